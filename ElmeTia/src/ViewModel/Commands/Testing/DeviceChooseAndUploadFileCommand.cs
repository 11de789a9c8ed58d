/*
 * Lets the user pick a file in a WinForms open dialog, then pairs it with the device and runs
 * DeviceUploadFileCommand through the relay command manager.
 */
using ElmeTia.Model;
using System.Windows.Forms;

namespace ElmeTia.ViewModel.Commands.Testing
{
    public class DeviceChooseAndUploadFileCommand : RelayCommand<DeviceModel>
    {
        private readonly IRelayCommandManager relayCommandManager;

        public DeviceChooseAndUploadFileCommand(IRelayCommandManager relayCommandManager)
        {
            this.relayCommandManager = relayCommandManager;
            canExecute = HasParam;
            execute = ChooseAndUploadFile;
        }

        private void ChooseAndUploadFile(DeviceModel device)
        {
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                DialogResult result = ofd.ShowDialog();
                // Cancelling or closing the dialog does nothing.
                if (result == DialogResult.OK)
                {
                    DeviceUploadFileValues values = new DeviceUploadFileValues(device, ofd.FileName);
                    // The upload runs as its own command, so this command only chooses the file.
                    relayCommandManager.RunCommand<DeviceUploadFileCommand, DeviceUploadFileValues>(values);
                }
            }
        }
    }
}
