/*
 * Attaches the application log to a MAPIMailer message with a fixed recipient and a subject built
 * from the product title, then calls SendMailPopup with a body inviting the user to describe the
 * issue. The mailer is disposed afterwards.
 */
using ElmeTia.Model;
using DraneZa;
using ElmeTia.Resources;

namespace ElmeTia.ViewModel.Commands.Testing
{
    public class EmailLogCommand : RelayCommand
    {
        public EmailLogCommand()
        {
            execute = EmailLog;
        }

        private void EmailLog(object param)
        {
            using (MAPIMailer mailer = new MAPIMailer())
            {
                mailer.AddAttachment(CommonApp.ApplicationLogPath);
                mailer.AddRecipient("logs@vendor.example");
                mailer.SendMailPopup(ResManager.GetString(StrKeys.IDS_PRODUCT_TITLE) + " Log", "If applicable, please enter any details about the issue here.");
            }
        }
    }
}
