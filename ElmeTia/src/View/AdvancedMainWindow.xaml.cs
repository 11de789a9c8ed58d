using System.ComponentModel;
using System.Windows;
using ElmeTia.ViewModel;

namespace ElmeTia.View
{
    /// <summary>
    /// The main window: connections tab and design-queue tab. Its placement is restored when it
    /// loads and saved when it closes, through the view model's commands.
    /// </summary>
    public partial class AdvancedMainWindow : Window, IMainWindow
    {
        private readonly IMainWindowViewModel viewModel;

        public AdvancedMainWindow(IMainWindowViewModel viewModel)
        {
            InitializeComponent();
            this.viewModel = viewModel;
            DataContext = viewModel;
        }

        /// <summary>
        /// Modeless: the main window runs for the life of the program.
        /// </summary>
        public void ShowWindow()
        {
            Show();
        }

        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            if (viewModel.InitializeWindowCommand.CanExecute(this))
            {
                viewModel.InitializeWindowCommand.Execute(this);
            }
        }

        private void WindowClosing(object sender, CancelEventArgs e)
        {
            if (viewModel.CloseCommand.CanExecute(this))
            {
                viewModel.CloseCommand.Execute(this);
            }
        }
    }
}
