/*
 * Converts a design received by the HTTPS server and uploads it to a connected Happy machine as a
 * background task whose state and progress are read through DeviceTaskBase. The constructor starts
 * RunAsync, which checks the machine's network status and then runs ConvertAndUploadAsync.
 * Converted output is grouped by base name so that each design file goes to the injected uploader
 * together with its header file. When the request carried explicit options, the machine's stored
 * output type and rotation are updated. Failures during conversion and upload are turned into task
 * states rather than rethrown.
 */
using ElmeTia.Logging;
using ElmeTia.Model.Happy;
using ElmeTia.Model.Interop;
using ElmeTia.Utilities;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ElmeTia.Model.HTTPSServer
{
    public class HappyMachineUploadTask : DeviceTaskBase
    {
        private readonly Task _task;
        private readonly IHappyMachineManager happyMachineManager;
        private readonly IHappyMachineUploader happyMachineUploader;
        private readonly IDesignConverter designConverter;
        private readonly INativeInteropInterface interopInterface;

        protected override Task task => _task;


        public HappyMachineUploadTask(MemoryStream fileContents, string fileName, string machineID, DesignConversionOptions fileOptions,
                                      IHappyMachineManager happyMachineManager, IHappyMachineUploader happyMachineUploader, IDesignConverter designConverter,
                                      INativeInteropInterface interopInterface)
        {
            this.happyMachineManager = happyMachineManager;
            this.happyMachineUploader = happyMachineUploader;
            this.designConverter = designConverter;
            this.interopInterface = interopInterface;
            // RunAsync runs synchronously up to its first await; work before its try block, such
            // as the machine lookup, is what can fault the task, while failures inside only set
            // State.
            _task = RunAsync(machineID, fileName, fileContents, fileOptions);
        }

        private OutputFileTypeData GetOutputFileTypeDataFromExtension(string extension)
        {
            var outputFileType = interopInterface.GetOutputFileTypes(MachineConnectionType.HappyMachine)
                .FirstOrDefault((OutputFileTypeData oft) => oft.Extension == extension);
            // Null from FirstOrDefault becomes OutputFileTypeData.Empty, the sentinel
            // ConvertAndUploadAsync checks for.
            return outputFileType ?? OutputFileTypeData.Empty;
        }

        private async Task ConvertAndUploadAsync(HappyMachine machine, string fileName, MemoryStream fileContents, DesignConversionOptions fileOptions)
        {
            // Convert to the format the machine prefers
            var conversionOptions = fileOptions ?? new DesignConversionOptions(machine.OutputFileType.Extension, machine.RotateDesign);
            string outputFolder = designConverter.ConvertDesign(fileName, conversionOptions, fileContents);
            // Null means conversion produced no folder; this plain exception becomes ServerError
            // in RunAsync.
            if (outputFolder == null)
            {
                throw new Exception($"Could not convert {fileName} to " + conversionOptions.OutputFileExtension.ToUpper() + " type");
            }
            using (new FileAutoDeleter(outputFolder))
            {
                string[] outputFiles = Directory.GetFiles(outputFolder);

                var outputFileTypes = interopInterface.GetOutputFileTypes(MachineConnectionType.HappyMachine);
                // Files are grouped by name without extension, ignoring case, so rose.TAP and
                // rose.hp1 form one group named rose.
                var groups = outputFiles.GroupBy(f => Path.GetFileNameWithoutExtension(f), StringComparer.OrdinalIgnoreCase);

                foreach (var group in groups)
                {
                    // Extensions are matched case-insensitively here, so .tap and .hp1 are found
                    // in either case.
                    string designFile = group.FirstOrDefault(f => string.Equals(Path.GetExtension(f), ".tap", StringComparison.OrdinalIgnoreCase));
                    string headerFile = group.FirstOrDefault(f => string.Equals(Path.GetExtension(f), ".hp1", StringComparison.OrdinalIgnoreCase));

                    // Every group must hold both a design and a header file. A lone rose.tap with
                    // no .hp1 aborts the push with UnprocessableEntity, which RunAsync reports as
                    // ServerError, and any groups handled before it have already been uploaded.
                    if ((designFile != null) && (headerFile != null))
                    {
                        // This comparison is ordinal and case-sensitive, unlike the matching
                        // above; a pair whose design extension equals no listed Happy type is
                        // skipped without error.
                        if (outputFileTypes.Any(outputFileType => outputFileType.Extension == Path.GetExtension(designFile)))
                        {
                            await happyMachineUploader.UploadFile(designFile, headerFile, machine.ID);
                        }
                    }
                    else
                    {
                        throw new HttpException(HttpStatusCodeEx.UnprocessableEntity, "Could not generate Happy design/header file.");
                    }
                }
            }

            // Settings are saved only when the request supplied options; an extension with no
            // matching type keeps the machine's existing output type.
            if (fileOptions != null)
            {
                var outputFileType = GetOutputFileTypeDataFromExtension(conversionOptions.OutputFileExtension);
                if (outputFileType.Equals(OutputFileTypeData.Empty))
                {
                    outputFileType = machine.OutputFileType;
                }
                var updatedMachine = machine.With(rotateDesign: conversionOptions.RotateDesign,
                                                  outputFileType: outputFileType);
                happyMachineManager.AddMachine(updatedMachine);
                Log.Info($"Applied Happy machine config after design push:\nOutput file type: {updatedMachine.OutputFileType.Description}\n" +
                         $"Rotate design: {updatedMachine.RotateDesign}");
            }
        }

        private async Task RunAsync(string machineID, string fileName, MemoryStream fileContents, DesignConversionOptions fileOptions)
        {
            var machine = happyMachineManager.GetMachine(machineID);

            // A disconnected machine only logs and sets ServerError; the uploader is never called.
            if (machine.NetworkStatus != MachineConnectionNetworkStatus.Connected)
            {
                Log.Error($"Failed to convert and upload design ({fileName}) sent from ES to Happy Machine (Tag {machineID}): Happy Machine not found.");
                State = TaskState.ServerError;
            }
            else
            {
                try
                {
                    State = TaskState.Uploading;
                    // Progress is set once to 50 for the whole step and is not raised on success.
                    ProgressPercentage = 50;
                    await ConvertAndUploadAsync(machine, fileName, fileContents, fileOptions);
                    Log.Info($"Successfully pushed design ({fileName}) from ES to Happy Machine (ID {machine.ID})");
                    State = TaskState.Succeeded;
                }
                catch (HappyMachineException e)
                {
                    // Busy and the two communication errors get their own states; any other Error
                    // value leaves State at Uploading.
                    switch (e.Error)
                    {
                        case HappyMachineError.Busy:
                            State = TaskState.ConnectionBusy;
                            break;
                        case HappyMachineError.NotFound:
                        case HappyMachineError.CommunicationFailed:
                            State = TaskState.MachineCommunicationError;
                            break;
                    }
                    Log.Error($"Happy machine error when uploading ({fileName}) to the Happy Machine (ID {machine.ID}). " +
                                                       $"Error: {e.Error}), message: {e.Message}");
                }
                catch (HttpException e)
                {
                    Log.Error($"HTTP error when uploading ({fileName}) to the Happy Machine (ID {machine.ID}). Status Code: {e.StatusCode})");
                    // This branch also covers the UnprocessableEntity raised when a design or
                    // header file is missing.
                    State = TaskState.ServerError;
                }
                catch (Exception e)
                {
                    Log.Exception(e, $"Failed to convert and upload design ({fileName}) sent from ES to Happy Machine (ID {machine.ID})");
                    State = TaskState.ServerError;
                }
            }
        }
    }
}
