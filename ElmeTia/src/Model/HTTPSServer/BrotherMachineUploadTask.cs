/*
 * Converts a design received by the HTTPS server and uploads the resulting files to a networked
 * Brother machine as a background task whose state and progress are read through DeviceTaskBase.
 * The constructor starts RunAsync at once, which checks that the machine is connected and creates
 * an HTTPS client that ConvertAndUploadAsync uses through a field. The client is destroyed after
 * the upload succeeds or fails. Converted files are size-checked against the machine's reported
 * memory before upload, and when the request carried explicit options the machine's stored output
 * type and rotation are updated to match.
 */
using ElmeTia.Logging;
using ElmeTia.Model.Brother;
using ElmeTia.Model.Interop;
using ElmeTia.Utilities;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace ElmeTia.Model.HTTPSServer
{
    public class BrotherMachineUploadTask : DeviceTaskBase
    {
        private readonly Task _task;
        private readonly IBrotherMachineManager brotherMachineManager;
        private readonly IBrotherHttpsClientFactory brotherHttpsClientFactory;
        private readonly IDesignConverter designConverter;
        private readonly INativeInteropInterface interopInterface;
        /// <summary>
        /// Assigned in RunAsync before ConvertAndUploadAsync runs, so that call order is required;
        /// stays null when the machine is not connected.
        /// </summary>
        private IBrotherHttpsClient brotherHttpsClient; 

        protected override Task task => _task;


        public BrotherMachineUploadTask(MemoryStream fileContents, string fileName, string machineID, DesignConversionOptions fileOptions,
                                        IBrotherMachineManager brotherMachineManager, IBrotherHttpsClientFactory brotherHttpsClientFactory,  IDesignConverter designConverter,
                                        INativeInteropInterface interopInterface)
        {
            this.brotherMachineManager = brotherMachineManager;
            this.brotherHttpsClientFactory = brotherHttpsClientFactory;
            this.designConverter = designConverter;
            this.interopInterface = interopInterface;
            // RunAsync executes on the constructor's thread up to its first await; failures inside
            // its try only set State, so the task itself faults only if the lookup or client
            // creation before it throws.
            _task = RunAsync(machineID, fileName, fileContents, fileOptions);
        }

        private OutputFileTypeData GetOutputFileTypeDataFromExtension(string extension)
        {
            var outputFileType = interopInterface.GetOutputFileTypes(MachineConnectionType.BrotherMachine)
                .FirstOrDefault((OutputFileTypeData oft) => oft.Extension == extension);
            // FirstOrDefault yields null when no Brother output type has exactly this extension,
            // and that is mapped to the Empty sentinel which ConvertAndUploadAsync compares
            // against.
            return outputFileType ?? OutputFileTypeData.Empty;
        }

        private async Task ConvertAndUploadAsync(BrotherMachine machine, string fileName, MemoryStream fileContents, DesignConversionOptions fileOptions)
        {
            // Convert to the format the machine prefers
            var conversionOptions = fileOptions ?? new DesignConversionOptions(machine.OutputFileType.Extension, machine.RotateDesign);
            // A null folder means conversion failed; this plain exception is caught in RunAsync
            // and becomes ServerError.
            string outputFolder = designConverter.ConvertDesign(fileName, conversionOptions, fileContents);
            if (outputFolder == null)
            {
                throw new Exception($"Could not convert {fileName} to " + conversionOptions.OutputFileExtension.ToUpper() + " type");
            }
            // The deleter is disposed when this block ends, even when a size check or upload
            // throws partway through the folder.
            using (new FileAutoDeleter(outputFolder))
            {
                string[] outputFiles = Directory.GetFiles(outputFolder);

                var outputFileTypes = interopInterface.GetOutputFileTypes(MachineConnectionType.BrotherMachine);
                foreach (string newFilePath in outputFiles)
                {
                    // Only files whose extension equals a Brother output type extension, compared
                    // ordinally and case-sensitively, are sent; anything else in the folder is
                    // skipped.
                    if (outputFileTypes.Any(outputFileType => outputFileType.Extension == Path.GetExtension(newFilePath)))
                    {
                        var fileInfo = new FileInfo(newFilePath);
                        // A machine reporting zero free memory skips both limits; otherwise a file
                        // larger than free memory or MaxUploadSize aborts the push, e.g. 600 KB
                        // against 512 KB free.
                        if (machine.MemoryAvailable > 0 &&
                            (fileInfo.Length > machine.MemoryAvailable || fileInfo.Length > machine.MaxUploadSize))
                        {
                            throw new HttpException(HttpStatusCodeEx.PayloadTooLarge, $"Memory insufficient to upload {newFilePath} to the Brother Machine.");
                        }
                        await brotherHttpsClient.UploadFileAsync(newFilePath);
                    }
                }
            }

            // Settings change only when the caller supplied options; an extension with no matching
            // output type keeps the machine's current type, while rotation still comes from the
            // options.
            if (fileOptions != null)
            {
                var outputFileType = GetOutputFileTypeDataFromExtension(conversionOptions.OutputFileExtension);
                if (outputFileType.Equals(OutputFileTypeData.Empty))
                {
                    outputFileType = machine.OutputFileType; 
                }
                var updatedMachine = machine.With(rotateDesign: conversionOptions.RotateDesign,
                                                  outputFileType: outputFileType);
                brotherMachineManager.AddMachine(updatedMachine); 
                Log.Info($"Applied Brother machine config after design push:\nOutput file type: {updatedMachine.OutputFileType.Description}\n" +
                         $"Rotate design: {updatedMachine.RotateDesign}");
            }
        }

        private async Task RunAsync(string machineID, string fileName, MemoryStream fileContents, DesignConversionOptions fileOptions)
        {
            var machine = brotherMachineManager.GetMachine(machineID);

            // A disconnected machine fails the task before any client is created, so the finally
            // block below is not reached.
            if (machine.NetworkStatus != MachineConnectionNetworkStatus.Connected)
            {
                Log.Error($"Failed to convert and upload design ({fileName}) sent from ES to Brother Machine (Tag {machineID}): Brother Machine not found.");
                State = TaskState.ServerError;
                return;
            }
            else
            {
                brotherHttpsClient = brotherHttpsClientFactory.Create(machine.ID, machine.IPAddress);
                try
                {
                    State = TaskState.Uploading;
                    // Progress is set once to 50 for the whole convert-and-upload step and is not
                    // raised on success.
                    ProgressPercentage = 50;
                    await ConvertAndUploadAsync(machine, fileName, fileContents, fileOptions);
                    Log.Info($"Successfully pushed design ({fileName}) from ES to Brother Machine (ID {machine.ID})");
                    State = TaskState.Succeeded;

                }
                catch (HttpException httpException)
                {
                    Log.Error($"HTTP error when uploading ({fileName}) to the Brother Machine (ID {machine.ID}). Status Code: {httpException.StatusCode})");
                    // Only a status equal to RequestEntityTooLarge maps to StorageFull; every
                    // other HTTP failure becomes ServerError.
                    if (httpException.StatusCode == HttpStatusCode.RequestEntityTooLarge)
                    {
                        State = TaskState.StorageFull;
                    }
                    else
                    {
                        State = TaskState.ServerError;
                    }
                    return;
                }
                catch (Exception e)
                {
                    Log.Exception(e, $"Failed to convert and upload design ({fileName}) sent from ES to Brother Machine (ID {machine.ID})");
                    State = TaskState.ServerError;
                    return;
                }
                finally
                {
                    brotherHttpsClientFactory.Destroy(brotherHttpsClient);
                }
            }
        }
    }
}
