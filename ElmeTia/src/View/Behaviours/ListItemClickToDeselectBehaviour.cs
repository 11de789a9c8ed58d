using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ElmeTia.View.Behaviours
{
    /// <summary>
    /// Deselects all rows when clicking anywhere that isnt on top of a list item.
    /// </summary>
    /// <remarks>
    /// By default, patient and job selection require the row to be selected.
    /// This makes it so that when you click in any non-row area, the datagrid is deselected.
    /// </remarks>
    public class ListItemClickToDeselectBehaviour : Behavior<ListBox>
    {
        protected override void OnAttached()
        {
            if (base.AssociatedObject != null)
            {
                base.OnAttached();
                this.AssociatedObject.MouseDown += AssociatedObject_MouseDown;
            }
        }

        protected override void OnDetaching()
        {
            if (base.AssociatedObject != null)
            {
                this.AssociatedObject.MouseDown -= AssociatedObject_MouseDown;
                base.OnDetaching();
            }
        }

        private void AssociatedObject_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ListBox listBox = sender as ListBox;
            // Only the hit visual itself is tested. Unlike the DataGrid variant, its parents are
            // not walked.
            if (VisualTreeHelper.HitTest(base.AssociatedObject, e.GetPosition(base.AssociatedObject)).VisualHit is ListBoxItem == false)
            {
                // UnselectAll clears every selected item, including in multi-select mode.
                listBox.UnselectAll();
            }
        }
    }
}
