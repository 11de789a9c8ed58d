/*
 * Test double for IBrotherHttpsClient that builds fixed JSON replies from its settable properties
 * and deserializes them with Newtonsoft.Json, so the Required rules of the response classes apply.
 * Setting StatusStatusCode or InfoStatusCode to anything but OK makes the matching call throw
 * HttpException with that code, which drives the 404 and failure paths in
 * InitDiscoveredMachineAsync. Reset restores the defaults.
 */
using Newtonsoft.Json;
using System.Net;
using System.Threading.Tasks;

namespace ElmeTia.Model.Brother
{
    class MockBrotherHttpsClient : IBrotherHttpsClient
    {
        /// <summary>
        /// Written into machine-id; discovery reads its first two digits, so the default 5412802868
        /// gives model number 54.
        /// </summary>
        public long MachineId { get; set; }

        public long PostSize { get; set; }

        public int Needles { get; set; }

        /// <summary>
        /// Written into the JSON as its integer value, which the oem field deserializes back to the
        /// enum.
        /// </summary>
        public MachineOEM MachineOEM { get; set; }


        /// <summary>
        /// Becomes storage free; capacity is fixed in the template.
        /// </summary>
        public long AvailableSpace { get; set; }


        public HttpStatusCode StatusStatusCode { get; set; }

        public HttpStatusCode InfoStatusCode { get; set; }

        /// <summary>
        /// Called by the constructor; the defaults make both info and status calls succeed.
        /// </summary>
        public void Reset()
        {
            MachineId = 5412802868;
            PostSize = 5000000;
            Needles = 999;
            MachineOEM = MachineOEM.Brother;

            AvailableSpace = 1200000;

            StatusStatusCode = HttpStatusCode.OK;
            InfoStatusCode = HttpStatusCode.OK;
        }

        public MockBrotherHttpsClient()
        {
            Reset();
        }

        public Task<BrotherMachineGetInfoResponse> GetInfoAsync()
        {
            // Throws synchronously instead of returning a faulted task; a caller awaiting inside a
            // try block catches it either way.
            if (InfoStatusCode != HttpStatusCode.OK)
            {
                throw new HttpException(InfoStatusCode, InfoStatusCode + " thrown.");
            }

            var responseString = GetInfoMockJSONResponse();
            var deserializeObject = JsonConvert.DeserializeObject<BrotherMachineGetInfoResponse>(responseString);
            return Task.FromResult(deserializeObject);
        }

        public Task<BrotherMachineGetStatusResponse> GetStatusAsync()
        {
            if (StatusStatusCode != HttpStatusCode.OK)
            {
                throw new HttpException(StatusStatusCode, StatusStatusCode + " thrown.");
            }

            var responseString = GetStatusMockJSONResponse();
            var deserializeObject = JsonConvert.DeserializeObject<BrotherMachineGetStatusResponse>(responseString);
            return Task.FromResult(deserializeObject);
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Does nothing and reports completion; filepath is ignored.
        /// </summary>
        public Task UploadFileAsync(string filepath)
        {
            return Task.FromResult(true);
        }

        #region IBrotherHttpsClient mock responses

        /// <summary>
        /// BrotherMachineGetInfoResponse reads name, oem, version, machine-id, needles and postsize
        /// from this template; discovery takes the machine's name from SNMP, not from here.
        /// </summary>
        private string GetInfoMockJSONResponse()
        {
            // Doubled braces are literal braces under string.Format; {0} to {3} are the OEM
            // integer, machine id, needle count and post size.
            return string.Format(@"
            {{
                ""model"": 54,
                ""type"": 2,
                ""oem"": {0},
                ""version"": ""1.82"",
                ""machine-id"": ""{1}"",
                ""serial"": ""H4B510614"",
                ""name"": ""NOT PR680W (this name will not be used)"",
                ""apis"": {{
                    ""pedxml"": {{
                        ""version"": 1
                    }},
                    ""monitoring"": {{
                        ""version"": 0,
                        ""availableversion"": ""1.1"",
                        ""previewresolution"": 2088
                    }},
                    ""monitoringpr"": {{
                        ""version"": 0,
                        ""previewresolution"": 2088
                    }},
                    ""camera"": {{
                        ""version"": 0,
                        ""hoopresolution"": 2203
                    }},
                    ""streaming"": {{
                        ""version"": 1
                    }}
                }},
                ""link"": {{
                    ""version"": 1
                }},
                ""features"": {{
                    ""embwidth"": 3000,
                    ""embheight"": 2000,
                    ""needles"": {2},
                    ""postsize"": {3}
                }}
            }}",(int)MachineOEM, MachineId, Needles, PostSize);
        }

        /// <summary>
        /// With the default AvailableSpace this deserializes to free 1200000 and capacity
        /// 209559552.
        /// </summary>
        private string GetStatusMockJSONResponse()
        {
            return string.Format(@"
            {{
                ""emb"": 2,
                ""linkstatus"": 0,
                ""storage"": {{
                    ""capacity"": 209559552,
                    ""free"": {0}
                }},
                ""hoop"": {{
                    ""type"": 104,
                    ""width"": 1800,
                    ""height"": 1300
                }},
                ""status"": 13
            }}", AvailableSpace);
        }

        #endregion
    }
}
