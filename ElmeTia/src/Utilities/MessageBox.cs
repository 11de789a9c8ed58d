using System.Linq;
using System.Windows;
using System.Windows.Interop;
using ElmeTia.Model;
using DraneZa;

namespace ElmeTia.Utilities
{
    /// <summary>
    /// A static class that controls message boxes
    /// </summary>
    public static class MessageBox
    {
        /// <summary> Whether or not to allow message boxes to be hidden through this class. If it is true no message boxes will be shown. </summary>
        public static bool SilentMode;

        /// <summary>
        /// Shows the error message with a hand icon
        /// </summary>
        /// <param name="message">Detailed error message</param>
        public static MessageBoxResult ShowError(string message)
        {
            // In SilentMode nothing is shown and the result is what the OK button would give.
            return SilentMode ? MessageBoxResult.OK
                              : ShowMessageBox(message, ResManager.GetString(StrKeys.IDS_ERROR), MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
        }

        /// <summary>
        /// Shows the error message with a custom title and a hand icon
        /// </summary>
        /// <param name="message">Detailed error message.</param>
        /// <param name="title">Customised title.</param>
        public static MessageBoxResult ShowError(string message, string title)
        {
            return SilentMode ? MessageBoxResult.OK
                              : ShowMessageBox(message, title, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
        }

        /// <summary>
        /// Shows the information message with an asterisk icon
        /// </summary>
        /// <param name="message">Detailed information.</param>
        public static MessageBoxResult ShowInfo(string message)
        {
            return SilentMode ? MessageBoxResult.OK
                              : ShowMessageBox(message, ResManager.GetString(StrKeys.IDS_INFO), MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
        }

        /// <summary>
        /// Shows the notification message box with custom caption
        /// providing no user interaction
        /// </summary>
        /// <param name="message">Notification to show.</param>
        /// <param name="caption">Customised caption.</param>
        public static MessageBoxResult ShowNotification(string message, string caption)
        {
            // Unlike the other helpers, notifications ignore SilentMode and are always shown.
            return ShowMessageBox(message, caption, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK);
        }

        /// <summary>
        /// Shows the confirmation yes/no message box with custom caption and default Yes
        /// </summary>
        /// <param name="message">Confirmation message to show.</param>
        /// <param name="caption">Customised caption.</param>
        /// <param name="defaultResult">The default option to be selected on opening the message box.</param>
        public static MessageBoxResult ShowConfirmation(string message, string caption, MessageBoxResult defaultResult = MessageBoxResult.Yes)
        {
            // SilentMode answers Yes regardless of defaultResult, so silent runs always take the
            // confirming path.
            return SilentMode ? MessageBoxResult.Yes
                              : ShowMessageBox(message, caption, MessageBoxButton.YesNo, MessageBoxImage.None, defaultResult);
        }

        /// <summary>
        /// Shows the message box.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="caption">The caption.</param>
        /// <param name="buttons">The buttons.</param>
        /// <param name="image">The image.</param>
        /// <param name="defaultResult">If no value is specified in defaultResult, the default action for the assigned MessageBoxButton is carried out. If, for example, MessageBoxButton.OK is assigned, then MessageBoxResult.OK is carried out if the user clicks the Enter key.</param>
        /// <returns></returns>
        public static MessageBoxResult ShowMessageBox(
            string message, string caption,
            MessageBoxButton buttons = MessageBoxButton.OK, 
            MessageBoxImage image = MessageBoxImage.None, 
            MessageBoxResult defaultResult = MessageBoxResult.OK)
        {
            // Finding the owner window reads Application windows, which must happen on their
            // owning thread, so it runs inside the dispatcher call together with Show. The user's
            // choice is returned to the caller.
            return Dispatcher.TheDispatcher.Invoke(() =>
            {
                var focusedWindow = GetFocusedWindow();

                // An owner keeps the box in front of the active window; when no application window
                // is active, the ownerless overload is used.
                return focusedWindow != null
                           ? System.Windows.MessageBox.Show(focusedWindow, message, caption, buttons, image, defaultResult)
                           : System.Windows.MessageBox.Show(message, caption, buttons, image, defaultResult);
            });
        }

        /// <summary>
        /// Gets the focused window.
        /// </summary>
        /// <returns></returns>
        private static Window GetFocusedWindow()
        {
            // Find the WPF Window that owns the active window handle, and use as parent
            var activeWindow = NativeMethods.GetActiveWindow();
            // Compared by native handle; gives null when none of this application's windows holds
            // the active handle.
            return Application.Current.Windows.OfType<Window>()
                .FirstOrDefault(window =>
                    new WindowInteropHelper(window).Handle == activeWindow);
        }
    }
}
