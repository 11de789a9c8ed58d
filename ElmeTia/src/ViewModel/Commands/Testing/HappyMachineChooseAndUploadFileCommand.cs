/*
 * Lets the user pick a file and upload it to a Happy machine, together with a header file that
 * must sit beside it. After the dialog returns OK, the upload runs in the work delegate of a modal
 * progress view. UploadFileAsync catches and logs every exception, so a failed upload leaves only
 * a log entry.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.ComponentModel;
using ElmeTia.Model.Happy;
using ElmeTia.Logging;
using DraneZa;
using ElmeTia.Utilities;
using ElmeTia.View;
using System.Threading.Tasks;

namespace ElmeTia.ViewModel.Commands.Testing
{
    public class HappyMachineChooseAndUploadFileCommand : RelayCommand<HappyMachineViewModel>
    {
        private readonly IViewFactory viewFactory;
        private readonly IHappyMachineUploader uploader;

        public HappyMachineChooseAndUploadFileCommand(IHappyMachineUploader uploader,
                                                      IViewFactory viewFactory)
        {
            this.viewFactory = viewFactory;
            this.uploader = uploader;
            canExecute = HasParam;
            execute = ChooseAndUploadFile;
        }

        /// <summary>
        /// Unlike the Brother command, this does not check the machine's network status before
        /// uploading.
        /// </summary>
        public void ChooseAndUploadFile(HappyMachineViewModel machine)
        {
            using (OpenFileDialog fileDialog = new OpenFileDialog())
            {
                if (fileDialog.ShowDialog() == DialogResult.OK)
                {
                    IModalProgressView progressWindow = viewFactory.CreateModalProgressView(
                        ResManager.GetString(StrKeys.IDS_UPLOADING_DEVICE_DESCRIPTION),
                        ResManager.GetString(StrKeys.IDS_UPLOADING),
                        (object sender, DoWorkEventArgs e) =>
                        {
                            // Blocks the worker until the upload ends; UploadFileAsync never
                            // throws, so nothing escapes this delegate.
                            UploadFileAsync(fileDialog.FileName, machine.ID).GetAwaiter().GetResult();
                        },
                        false,
                        true);
                    LifetimeManagement.DestroyOnClose(progressWindow, viewFactory);
                    progressWindow.ShowWindow();
                }
            }
        }

        private async Task UploadFileAsync(string fileName, string machineID)
        {
            try
            {
                // The header path is the chosen path with its extension swapped, for example
                // C:\designs\rose.dat becomes C:\designs\rose.HP1.
                string headerFilePath = Path.ChangeExtension(fileName, ".HP1");
                if (!File.Exists(headerFilePath))
                {
                    // This exception is caught just below, so a missing header is logged and the
                    // upload is skipped.
                    throw new InvalidOperationException($"{headerFilePath} does not exist!");
                }
                await uploader.UploadFile(fileName, headerFilePath, machineID);
                Log.Debug($"Successfully uploaded {fileName} to the Happy Machine (ID: {machineID})");
            }
            catch (Exception ex)
            {
                Log.Exception(ex, $"Failed to upload {fileName} to the Happy Machine (ID: {machineID})");
            }
        }
    }
}
