/*
 * Main window view model for the advanced layout: it adds the design queue view model and a
 * bindable selected tab index to the base window, and the tab index starts on the first tab.
 */
using ElmeTia.View;
using ElmeTia.ViewModel.Commands;

namespace ElmeTia.ViewModel
{
    public class AdvancedMainWindowViewModel : MainWindowViewModel
    {
        /// <summary>
        /// Index of the tab shown at startup. The constructor assigns it through the SelectedTab
        /// setter, not the field.
        /// </summary>
        private const int EmbroideryConnectTabIndex = 0;

        private int _selectedTab;

        public IManageDesignQueueViewModel ManageDesignQueueVM { get; }

        public int SelectedTab
        {
            get => _selectedTab;
            set => SetProperty(ref _selectedTab, value);
        }

        public AdvancedMainWindowViewModel(
            IManageMachineConnectionsViewModel manageMachineConnectionsViewModel,
            IManageDesignQueueViewModel manageDesignQueueViewModel,
            IRelayCommandManager relayCommandManager)
            : base(manageMachineConnectionsViewModel, relayCommandManager)
        {
            ManageDesignQueueVM = manageDesignQueueViewModel;
            SelectedTab = EmbroideryConnectTabIndex;
        }
    }
}
