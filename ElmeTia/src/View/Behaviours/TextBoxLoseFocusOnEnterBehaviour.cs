/*
 * Pressing Enter or Return in a TextBox moves keyboard focus to the containing window, which ends
 * the edit the same way clicking away would.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ElmeTia.View.Behaviours
{
    /// <summary>
    /// Makes the text box losing focus and sets the focus to the parent window.
    /// </summary>
    public class TextBoxLoseFocusOnEnterBehaviour : Behavior<TextBox>
    {
        protected override void OnAttached()
        {
            if(base.AssociatedObject != null)
            {
                base.OnAttached();
                base.AssociatedObject.PreviewKeyDown += AssociatedObject_PreviewKeyDown;
            }
        }

        protected override void OnDetaching()
        {
            if (base.AssociatedObject != null)
            {
                base.AssociatedObject.PreviewKeyDown -= AssociatedObject_PreviewKeyDown;
                base.OnDetaching();
            }
        }

        private void AssociatedObject_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Enter || e.Key == Key.Return)
            {
                TextBox textbox = sender as TextBox;
                if (textbox != null)
                {
                    // Focusing the window takes keyboard focus from the text box, which triggers
                    // LostFocus-based binding updates. Marking the key handled stops the text
                    // box's own key handling from processing the Enter.
                    Window window = Window.GetWindow(textbox);
                    window.Focus();
                    e.Handled = true;
                }
            }
        }
    }
}
