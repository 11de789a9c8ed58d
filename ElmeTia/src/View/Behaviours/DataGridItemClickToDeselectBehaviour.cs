using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ElmeTia.View.Behaviours
{
    /// <summary>
    /// Deselects all rows when clicking anywhere that isnt on top of a row.
    /// </summary>
    /// <remarks>
    /// By default, patient and job selection require the row to be selected.
    /// This makes it so that when you click in any non-row area, the datagrid is deselected.
    /// </remarks>
    public class DataGridItemClickToDeselectBehaviour : Behavior<DataGrid>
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

        /// <summary>
        /// A press anywhere not inside a DataGridRow clears the whole selection.
        /// </summary>
        private void AssociatedObject_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DataGrid dataGrid = sender as DataGrid;
            System.Windows.Media.HitTestResult r =
            System.Windows.Media.VisualTreeHelper.HitTest(dataGrid, e.GetPosition(dataGrid));

            // A null result means nothing was hit, and that also counts as outside a row.
            if (r == null || !IsPartOfDataGridRow(r.VisualHit))
            {
                dataGrid.UnselectAll();
            }
        }

        /// <summary>
        /// Walks visual parents from the hit element, so a click on a cell's text or border still
        /// counts as on the row.
        /// </summary>
        private bool IsPartOfDataGridRow(DependencyObject obj)
        {
            while (obj != null)
            {
                if (obj is DataGridRow)
                {
                    return true;
                }
                obj = System.Windows.Media.VisualTreeHelper.GetParent(obj);
            }
            return false;
        }
    }
}
