/*
 * Exposes WindowStartupLocation as an attached property. Window.WindowStartupLocation is not a
 * dependency property, so this lets the value come from a style or binding. Each new value is
 * copied onto the host window's own property.
 */
using System.Windows;

namespace ElmeTia.View.Behaviours
{
    /// <summary>
    /// Controls the startup location of the host window.
    /// </summary>
    /// <remarks>
    /// This is taken from this source: https://stackoverflow.com/questions/15624319/wpf-dynamically-set-startuplocation-of-window
    /// </remarks>
    public static class WindowStartupLocationBehaviour
    {
        /// <summary>
        /// The default is Manual, the same as the Window default, so assigning Manual raises no
        /// change callback and leaves the window as it is.
        /// </summary>
        public static readonly DependencyProperty WindowStartupLocationProperty =
            DependencyProperty.RegisterAttached("WindowStartupLocation", typeof(WindowStartupLocation), typeof(WindowStartupLocationBehaviour),
            new UIPropertyMetadata(WindowStartupLocation.Manual, OnWindowStartupLocationChanged));
        public static void SetWindowStartupLocation(DependencyObject DepObject, WindowStartupLocation value)
        {
            DepObject.SetValue(WindowStartupLocationProperty, value);
        }
        public static WindowStartupLocation GetWindowStartupLocation(DependencyObject DepObject)
        {
            return (WindowStartupLocation)DepObject.GetValue(WindowStartupLocationProperty);
        }
        private static void OnWindowStartupLocationChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Targets that are not a Window are ignored, and the copied value only affects
            // placement if it is set before the window is shown.
            var window = sender as Window;
            if (window != null)
            {
                window.WindowStartupLocation = GetWindowStartupLocation(window);
            }
        }
    }
}
