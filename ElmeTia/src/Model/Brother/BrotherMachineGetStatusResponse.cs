/*
 * Newtonsoft.Json target for the status reply; storage is pre-created, so discovery can write
 * int.MinValue into it after a 404.
 */
using Newtonsoft.Json;

namespace ElmeTia.Model.Brother
{
    public class BrotherMachineGetStatusResponse
    {
        public Storage storage = new Storage();

        public class Storage
        {
            [JsonProperty(Required = Required.Always)]
            public int free;
            [JsonProperty(Required = Required.Always)]
            public int capacity;
        }
    }
}
