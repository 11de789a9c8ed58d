using System.Collections.Generic;

namespace ElmeTia.Model.Brother
{
    /// <summary>
    /// Keys are in the ModelNumber format i.e. First two digits of machineId that are available in https://&lt;ip-address&gt;/det/machine_info.json
    /// </summary>
    static class KnownBrotherMachineModels
    {
        /// <summary>
        /// Key is the integer value of the first two characters of machine-id. A number not listed
        /// causes the machine to be skipped. Several keys may map to the same model.
        /// </summary>
        public static readonly Dictionary<int, string> Models = new Dictionary<int, string>()
        { 
            {52, "PR1055X/PR1060W" },
            {53, "PR1055X/PR1060W" },
            {54, "PR680W" },
            {55, "PR680W" } 
        };
    }
}
