/*
 * Filters typed input in a TextBox so that only the digits 0 to 9 are inserted, by handling
 * PreviewTextInput before the text reaches the box.
 */
using Microsoft.Xaml.Behaviors;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;

namespace ElmeTia.View.Behaviours
{
    /// <summary>
    /// Blocks any non numeric text from being put into the text box.
    /// </summary>
    internal class NumericTextBoxBehaviour : Behavior<TextBox>
    {
        protected override void OnAttached()
        {
            if (base.AssociatedObject != null)
            {
                base.OnAttached();
                this.AssociatedObject.PreviewTextInput += AssociatedObject_PreviewTextInput;
            }
        }

        protected override void OnDetaching()
        {
            if (base.AssociatedObject != null)
            {
                this.AssociatedObject.PreviewTextInput -= AssociatedObject_PreviewTextInput;
                base.OnDetaching();
            }
        }

        private void AssociatedObject_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Any non-digit marks the input handled and drops it, so "7" passes while "-", "." or
            // a space is rejected; negative and decimal values cannot be typed.
            Regex rx = new Regex("[^0-9]+");
            e.Handled = rx.IsMatch(e.Text);
        }
    }
}
