using System.Windows;

namespace ElmeTia.View.Behaviours
{
    /// <summary>
    /// Closes the window when the bound value turns true. Bound to a view model's
    /// WindowCloseTrigger on the window (or any element in it):
    /// behaviours:WindowCloseBehaviour.CloseTrigger="{Binding WindowCloseTrigger}".
    /// </summary>
    public static class WindowCloseBehaviour
    {
        public static readonly DependencyProperty CloseTriggerProperty =
            DependencyProperty.RegisterAttached("CloseTrigger", typeof(bool), typeof(WindowCloseBehaviour),
            new PropertyMetadata(false, OnCloseTriggerChanged));

        public static bool GetCloseTrigger(DependencyObject obj)
        {
            return (bool)obj.GetValue(CloseTriggerProperty);
        }

        public static void SetCloseTrigger(DependencyObject obj, bool value)
        {
            obj.SetValue(CloseTriggerProperty, value);
        }

        private static void OnCloseTriggerChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                Window.GetWindow(obj)?.Close();
            }
        }
    }
}
