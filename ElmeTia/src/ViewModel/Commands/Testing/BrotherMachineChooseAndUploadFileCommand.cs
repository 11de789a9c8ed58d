/*
 * Lets the user pick a file and upload it to a connected Brother machine. The upload runs in the
 * work delegate of a modal progress view. That delegate creates an HTTPS client for the machine,
 * refuses files that exceed the reported free memory or the upload limit, uploads, and destroys
 * the client in a finally block. Failures are only logged and the user gets no dialog.
 */
using ElmeTia.Logging;
using ElmeTia.Model;
using ElmeTia.Model.Brother;
using ElmeTia.Utilities;
using ElmeTia.View;
using DraneZa;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace ElmeTia.ViewModel.Commands.Testing
{
    public class BrotherMachineChooseAndUploadFileCommand : RelayCommand<BrotherMachineViewModel>
    {
        private readonly IBrotherHttpsClientFactory brotherHttpsClientFactory;
        private readonly IViewFactory viewFactory;
        /// <summary>
        /// Set inside each upload's work delegate and destroyed at its end; it is stored in a field
        /// rather than a local.
        /// </summary>
        private IBrotherHttpsClient brotherHttpsClient;

        public BrotherMachineChooseAndUploadFileCommand(IBrotherHttpsClientFactory brotherHttpsClientFactory,
                                                        IViewFactory viewFactory)
        {
            this.brotherHttpsClientFactory = brotherHttpsClientFactory;
            this.viewFactory = viewFactory;
            canExecute = HasParam;
            execute = ChooseAndUploadFile;
        }

        private void ChooseAndUploadFile(BrotherMachineViewModel machine)
        {
            // A machine that is not connected is logged and skipped before any dialog opens.
            if (machine.NetworkStatus != MachineConnectionNetworkStatus.Connected)
            {
                Log.Error($"Brother Machine (ID {machine.ID} is not connected!");
                return;
            }

            using (OpenFileDialog fileDialog = new OpenFileDialog())
            {
                // Cancelling the file dialog ends the command without any upload.
                if (fileDialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                IModalProgressView progressWindow = viewFactory.CreateModalProgressView(
                    ResManager.GetString(StrKeys.IDS_UPLOADING_DEVICE_DESCRIPTION),
                    ResManager.GetString(StrKeys.IDS_UPLOADING),
                    (object sender, DoWorkEventArgs e) =>
                    {
                        try
                        {
                            brotherHttpsClient = brotherHttpsClientFactory.Create(machine.ID, machine.IPAddress);
                            FileInfo selectedFile = new FileInfo(fileDialog.FileName);
                            // The size check runs only when the machine reports free memory above
                            // zero. For example, a 6,000,000-byte file with 5,000,000 available is
                            // refused. With 0 reported, neither the free-memory limit nor
                            // MaxUploadSize is checked.
                            if (machine.MemoryAvailable > 0)
                            {
                                if (selectedFile.Length > machine.MemoryAvailable || selectedFile.Length > machine.MaxUploadSize)
                                {
                                    Log.Error($"Failed to upload design to Brother Machine (ID {machine.ID}). Storage not enough.");
                                    // This return still passes through the finally block, so the
                                    // client is destroyed here too.
                                    return;
                                }
                            }
                            // GetAwaiter().GetResult() blocks the worker until the upload ends and
                            // rethrows the original exception rather than an AggregateException,
                            // so the catch blocks below see HttpException directly.
                            brotherHttpsClient.UploadFileAsync(fileDialog.FileName).GetAwaiter().GetResult();
                            Log.Info($"File {fileDialog.FileName} successfully uploaded to the brother machine (ID {machine.ID}).");
                        }
                        catch (HttpException he)
                        {
                            Log.Error($"HTTPS error occured uploading file to brother machine. Status code {he.StatusCode.ToString()}");
                        }
                        catch (Exception brotherMachineException)
                        {
                            Log.Exception(brotherMachineException, "");
                        }
                        finally
                        {
                            brotherHttpsClientFactory.Destroy(brotherHttpsClient);
                        }
                    },
                    false,
                    true);
                // Registers the window with the view factory for disposal when it closes, before
                // it is shown.
                LifetimeManagement.DestroyOnClose(progressWindow, viewFactory);
                progressWindow.ShowWindow();
            }
        }
    }
}
