using System;
using System.Windows;
using ElmeTia.Utilities;
using ElmeTia.ViewModel;

namespace ElmeTia.View
{
    /// <summary>
    /// Test window (debug): device, logger, LED and machine test commands. Console output goes to
    /// the window's text box while it is open.
    /// </summary>
    public partial class TestView : Window, ITestView
    {
        private readonly ConsoleBox consoleBox;

        public TestView(ITestViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            consoleBox = new ConsoleBox(ConsoleOutput);
        }

        /// <summary>
        /// Modeless, so the test window stays open beside the main window.
        /// </summary>
        public void ShowWindow()
        {
            Show();
        }

        /// <summary>
        /// Gives the console back its previous writers.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            consoleBox.Dispose();
            base.OnClosed(e);
        }
    }
}
