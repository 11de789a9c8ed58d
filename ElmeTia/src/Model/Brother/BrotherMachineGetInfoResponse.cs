/*
 * Newtonsoft.Json target for the machine info reply; Required.Always makes deserialization throw
 * when a marked field is absent.
 */
using Newtonsoft.Json;

namespace ElmeTia.Model.Brother
{
    public class BrotherMachineGetInfoResponse
    {
        [JsonProperty(Required = Required.Always)]
        public string name;
        [JsonProperty(Required = Required.Always)]
        public MachineOEM oem;
        [JsonProperty(Required = Required.Always)]
        public string version;
        /// <summary>
        /// Maps the hyphenated JSON key; discovery reads its first two characters as the model
        /// number.
        /// </summary>
        [JsonProperty(Required = Required.Always, PropertyName = "machine-id")]
        public string machineId;
        /// <summary>
        /// Pre-created, so features is never null when the reply has no features object; needles
        /// and postsize are then 0.
        /// </summary>
        public Features features = new Features();

        public class Features
        {
            [JsonProperty(Required = Required.Always)]
            public int needles;
            [JsonProperty(Required = Required.Always)]
            public int postsize;
        }
    }
}
