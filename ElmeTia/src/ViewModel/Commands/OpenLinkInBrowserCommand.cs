/*
 * Opens the Uri parameter through the shell's default handler; the command is disabled when the
 * Uri is null.
 */
using System;
using System.Diagnostics;

namespace ElmeTia.ViewModel.Commands
{
    public class OpenLinkInBrowserCommand : RelayCommand<Uri>
    {
        public OpenLinkInBrowserCommand() : base((url) => Process.Start(new ProcessStartInfo(url.ToString()) { UseShellExecute = true }), (url) => url != null)
        {
        }
    }
}
