/*
 * Opens the help home page through the shell's default handler. The URL is looked up once, when
 * the command is constructed, because it is a field initializer.
 */
using System;
using System.Diagnostics;
using ElmeTia.Utilities;

namespace ElmeTia.ViewModel.Commands
{
    public class OpenHelpLinkCommand : RelayCommand
    {
        private readonly Uri helpUrl = HelpUrls.GetHelpUrl(HelpTopicIds.HELP_HOME);

        public OpenHelpLinkCommand()
        {
            // UseShellExecute hands the link to the shell's default handler.
            execute = _ => Process.Start(new ProcessStartInfo(helpUrl.ToString()) { UseShellExecute = true });
        }
    }
}
