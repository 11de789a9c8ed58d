/*
 * A left click on a connection in the list selects it and at once opens it for editing through the
 * view model. A view-mode switch button is passed on to the same view model. Both handlers do
 * nothing when the data context is not an IManageMachineConnectionsViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using ElmeTia.ViewModel;

namespace ElmeTia.View {
    /// <summary>
    /// Interaction logic for ManageMachineConnectionsTab.xaml
    /// </summary>
    public partial class ManageMachineConnectionsTab : UserControl {
        public ManageMachineConnectionsTab() {
            InitializeComponent();
        }

        private void ConnectionsBox_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
            if (e.ChangedButton == MouseButton.Left) {
                // find the ListBoxItem
                ListBoxItem container = ItemsControl.ContainerFromElement(
                    sender as ListBox, e.OriginalSource as DependencyObject) as ListBoxItem;

                if (container != null) {
                    // access the item
                    var item = container.Content as IMachineConnectionViewModel;
                    if (item != null) {
                        if (DataContext is IManageMachineConnectionsViewModel viewModel) {
                            // the edit command follows the selection
                            viewModel.SelectedConnection = item;
                            if (viewModel.EditConnectionCommand.CanExecute(item)) {
                                viewModel.EditConnectionCommand.Execute(item);
                            }
                        }
                    }
                }
            }
        }

        private void SwitchViewModeClick(object sender, RoutedEventArgs e) {
            if (DataContext is IManageMachineConnectionsViewModel viewModel) {
                viewModel.HandleSwitchViewMode();
            }
        }
    }
}
