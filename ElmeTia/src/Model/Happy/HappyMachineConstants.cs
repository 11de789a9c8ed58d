using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using ElmeTia.Logging;

namespace ElmeTia.Model.Happy
{
    internal static class HappyMachineConstants
    {
        /// <summary>
        /// 15 = machineMessagePrefix (4) + checkMachineStateResponsePrefix (3) + payload (5) +
        /// checkMachineStateResponseSuffix (3).
        /// </summary>
        public const int checkMachineStateResponseLength = 15;
        /// <summary>
        /// Must match the length of checkMachineStateResponseBusyPayload.
        /// </summary>
        public const int checkMachineStateResponsePayloadLength = 5;
        public const int checkUploadResponseLength = 16;
        public const int skippableBytesFromPayloadLength = 4;
        public const int initialCommandResponseLength = 66;

        public static readonly int READ_BUFFER_SIZE = 4096;

        /// <summary>
        /// Commands should be retried with up to this many attempts in total
        /// </summary>
        public static readonly int MAX_COMMAND_RETRIES = 10;

        // Breakdown of command formats:
        //      55:3C:55:52:05:00:<COMMAND>:<COMMAND_DATA>:0D:00

        // Machine type comes from this command we issue
        public static readonly Dictionary<int, string> HappyMachineTypeToModel = new Dictionary<int, string>()
        {
            { 1, "HCS (Mono)" },
            { 2, "HCS (Color LCD)" },
            { 3, "HCD" },
            { 4, "HCR" },
            { 5, "HCH" },
            { 6, "HCS" },
            { 7, "HCD2" },
            { 8, "HCR2" },
            { 9, "HFR" },
            { 10, "HCH Plus" },
            { 11, "HCS3" },
            { 12, "HCD3" },
            { 13, "HCR3" },
            { 14, "HCR3E" },
            { 15, "HCU" },
            { 16, "HCT" },
        };

        // Need to issue this first.
        public static readonly byte[] initiateCommandData = new byte[]
        {
            // CMD = RI
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x55, 0x3C, 0x55, 0x52,
            0x05, 0x00, 0x52, 0x49, 0x52, 0x0D, 0x00
        };

        /// <summary>
        /// This uses the same layout as initiateCommandData: six zero bytes, then the frame from
        /// the breakdown comment above.
        /// </summary>
        public static readonly byte[] checkMachineStateData = new byte[]
        {
            // CMD = RJ
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x55, 0x3C, 0x55, 0x52,
            0x05, 0x00, 0x52, 0x4A, 0xFF, 0x0D, 0x00
        };

        // Design file routines.
        public static readonly byte[] designHeaderPrefix = new byte[]
        {
            //       U     <       U     M      \t        \f       P       P       S    \001
            0x55, 0x3c, 0x55, 0x4d, 0x09, 0x0c, 0x50, 0x50, 0x53, 0x01,
            0x00, 0x01, 0x00,
        };

        /// <summary>
        /// These are the first nine bytes of designHeaderPrefix, so a change to either should be
        /// made to both.
        /// </summary>
        public static readonly byte[] designFilePrefix = new byte[]
        {
            //       U     <       U     M      \t        \f       P       P       S
            0x55, 0x3c, 0x55, 0x4d, 0x09, 0x0c, 0x50, 0x50, 0x53,
        };

        public static readonly byte[] designUploadSuffix = new byte[]
        {
            //      CR      NULL
            0x0D, 0x00
        };

        // Messages to/from machine.
        public static readonly byte[] machineMessagePrefix = new byte[]
        {
            // U     >     U     M
            0x55, 0x3E, 0x55, 0x4D,
        };

        /// <summary>
        /// This follows machineMessagePrefix in a state response, with the five-byte payload after
        /// it.
        /// </summary>
        public static readonly byte[] checkMachineStateResponsePrefix = new byte[]
        {
            // Key parameters (0x09 0x00 and 0x44)
            0x09, 0x00, 0x44
        };
        public static readonly byte[] checkMachineStateResponseSuffix = new byte[]
        {
            // NULL  CR      NULL
            0x00, 0x0D, 0x00
        };

        /// <summary>
        /// If the five payload bytes equal these, the machine reports busy, and the length must
        /// stay at checkMachineStateResponsePayloadLength.
        /// </summary>
        public static readonly byte[] checkMachineStateResponseBusyPayload = new byte[]
        {
            // D     D     NULL  NULL  NULL
            0x44, 0x44, 0x00, 0x00, 0x00
        };

        public static readonly byte[] uploadSuccessPayload = new byte[]
        {
            // Y
            0x59
        };

        public static readonly byte[] checkUploadResponsePrefix = new byte[]
        {
            // Key parameters (0x0a 0x00 and PPR)
            0x0a, 0x00, 0x50, 0x50, 0x52
        };
        public static readonly byte[] checkUploadResponseSuffix = new byte[]
        {
            // CR      NULL
            0x0D, 0x00
        };

        // Initial command
        public static readonly byte initialCommandByte_7th = 0x50;
        public static readonly byte initialCommandByte_8th = 0x49;
        public static readonly byte initialCommandByte_27th = 0x54;
        public static readonly byte initialCommandByte_29th = 0x43;
        public static readonly byte initialCommandByte_36th = 0x52;

        public static readonly byte[] initialCommandResponseSuffix = new byte[]
        {
            // NULL  CR      NULL
            0x00, 0x0D, 0x00
        };
    }
}
