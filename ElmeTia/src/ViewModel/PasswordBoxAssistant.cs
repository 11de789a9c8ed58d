/*
 * Keeps a PasswordBox's Password and the attached BoundPassword property in step in both
 * directions. Setting BindPassword to true hooks the box's PasswordChanged event. After that,
 * typing copies Password into BoundPassword, and a binding that writes BoundPassword pushes the
 * new text into the box. The private UpdatingPassword flag marks the moment when the box itself is
 * writing BoundPassword, so the change callback does not write that same value back into the box.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElmeTia.ViewModel
{
    // PasswordBox doesn't support binding to the Password property for security reasons.
    // This class attached to the PasswordBox is a workaround that enables binding to that property.
    public static class PasswordBoxAssistant
    {
        /// <summary>
        /// Defaults to string.Empty, and every change runs OnBoundPasswordChanged, which is the
        /// path from a binding into the box.
        /// </summary>
        public static readonly DependencyProperty BoundPassword =
            DependencyProperty.RegisterAttached("BoundPassword", typeof(string), typeof(PasswordBoxAssistant), new PropertyMetadata(string.Empty, OnBoundPasswordChanged));

        public static readonly DependencyProperty BindPassword =
            DependencyProperty.RegisterAttached("BindPassword", typeof(bool), typeof(PasswordBoxAssistant), new PropertyMetadata(false, OnBindPasswordChanged));

        /// <summary>
        /// Reentrancy guard that is true only while HandlePasswordChanged is copying the box's text
        /// into BoundPassword.
        /// </summary>
        private static readonly DependencyProperty UpdatingPassword = 
            DependencyProperty.RegisterAttached("UpdatingPassword", typeof(bool), typeof(PasswordBoxAssistant), new PropertyMetadata(false));

        private static void OnBoundPasswordChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            // Changes are ignored unless BindPassword is true on the element, so attaching
            // BoundPassword alone has no effect.
            if (depObj == null || !GetBindPassword(depObj))
            {
                return;
            }

            PasswordBox passwordBox = depObj as PasswordBox;
            // The handler is removed before Password is assigned so the assignment cannot trigger
            // HandlePasswordChanged and loop back into BoundPassword. It is re-added afterwards,
            // which also leaves exactly one subscription however many times this runs.
            passwordBox.PasswordChanged -= HandlePasswordChanged;

            // When the change came from the box itself, the box already holds this text, so it is
            // not written back.
            if (!GetUpdatingPassword(passwordBox))
            {
                passwordBox.Password = (string)e.NewValue;
            }

            passwordBox.PasswordChanged += HandlePasswordChanged;
        }

        private static void OnBindPasswordChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            PasswordBox passwordBox = depObj as PasswordBox;

            if (passwordBox == null)
            {
                return;
            }

            // Removing on an old true value and adding on a new true value keeps the handler
            // attached once. Toggling false to true to false leaves no subscription.
            if ((bool)e.OldValue)
            {
                passwordBox.PasswordChanged -= HandlePasswordChanged;
            }

            if ((bool)e.NewValue)
            {
                passwordBox.PasswordChanged += HandlePasswordChanged;
            }
        }

        private static void HandlePasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox passwordBox = sender as PasswordBox;

            // The flag brackets SetBoundPassword so that OnBoundPasswordChanged, which runs inside
            // that call, sees it set and skips reassigning Password.
            SetUpdatingPassword(passwordBox, true);
            SetBoundPassword(passwordBox, passwordBox.Password);
            SetUpdatingPassword(passwordBox, false);
        }

        public static void SetBindPassword(DependencyObject depObj, bool value)
        {
            depObj.SetValue(BindPassword, value);
        }

        public static bool GetBindPassword(DependencyObject depObj)
        {
            return (bool)depObj.GetValue(BindPassword);
        }

        public static string GetBoundPassword(DependencyObject depObj)
        {
            return (string)depObj.GetValue(BoundPassword);
        }

        public static void SetBoundPassword(DependencyObject depObj, string value)
        {
            depObj.SetValue(BoundPassword, value);
        }

        private static bool GetUpdatingPassword(DependencyObject depObj)
        {
            return (bool)depObj.GetValue(UpdatingPassword);
        }

        private static void SetUpdatingPassword(DependencyObject depObj, bool value)
        {
            depObj.SetValue(UpdatingPassword, value);
        }
    }
}
