/*
 * JSON shape for device behaviour settings: clearStorageOnPower is required, the two nullable
 * flags are dropped when null, and the wrapper nests it all under a behaviour key.
 */
using Newtonsoft.Json;

namespace ElmeTia.Model.DeviceAPI
{
    public class BehaviourConfigData
    {
        [JsonProperty(Required = Required.Always)]
        public bool clearStorageOnPower;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? checkDiskOnPower;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? hddCompatibilityMode;
    }
    public class WrappedBehaviourConfigData
    {
        public BehaviourConfigData behaviour = new BehaviourConfigData();        
    }
}
