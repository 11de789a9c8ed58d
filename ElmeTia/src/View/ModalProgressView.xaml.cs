using System;
using System.ComponentModel;
using System.Windows;
using ElmeTia.View.Behaviours;
using ElmeTia.ViewModel;

namespace ElmeTia.View
{
    /// <summary>
    /// Modal progress window running one background task. The work starts when the window loads;
    /// the window closes when it completes. Closing it early asks the view model to abort the
    /// work, and a refused abort keeps it open.
    /// </summary>
    public partial class ModalProgressView : Window, IModalProgressView, IDisposable
    {
        private readonly IViewModelFactory viewModelFactory;
        private readonly IModalProgressViewModel viewModel;

        /// <summary>
        /// Parameter names are those IViewFactory.CreateModalProgressView passes.
        /// </summary>
        public ModalProgressView(string description, string title, DoWorkEventHandler workerAction, bool canCancel, bool isIndeterminate,
            IViewModelFactory viewModelFactory)
        {
            this.viewModelFactory = viewModelFactory;
            viewModel = viewModelFactory.CreateModalProgressViewModel(workerAction, canCancel, isIndeterminate);
            InitializeComponent();

            Title = title;
            DescriptionText.Text = description;
            Progress.IsIndeterminate = isIndeterminate;
            viewModel.ProgressChanged += ShowProgress;
            DataContext = viewModel;
        }

        /// <summary>
        /// Modal, so the caller reads the work's outcome after the window has closed.
        /// </summary>
        public void ShowWindow()
        {
            ShowDialog();
        }

        /// <summary>
        /// Releases the view model through the factory that created it.
        /// </summary>
        public void Dispose()
        {
            viewModel.ProgressChanged -= ShowProgress;
            viewModelFactory.Destroy(viewModel);
        }

        private void ShowProgress(object sender, ProgressChangedEventArgs e)
        {
            ProgressBarSmootherBehaviour.SetSmoothValue(Progress, e.ProgressPercentage);
        }

        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            viewModel.StartWork();
        }

        private void WindowClosing(object sender, CancelEventArgs e)
        {
            viewModel.AbortCommand.Execute(e);
        }
    }
}
