using System;
using System.Windows;
using ElmeTia.ViewModel;

namespace ElmeTia.View
{
    /// <summary>
    /// Progress window waiting for one device's firmware update; it closes when the view model
    /// reports the update complete or timed out.
    /// </summary>
    public partial class UpdatingProgressView : Window, IUpdatingProgressView, IDisposable
    {
        private readonly IViewModelFactory viewModelFactory;
        private readonly IUpdatingProgressViewModel viewModel;

        /// <summary>
        /// Parameter names are those IViewFactory.CreateUpdatingProgressView passes.
        /// </summary>
        public UpdatingProgressView(string description, string title, string updatingDeviceID, IViewModelFactory viewModelFactory)
        {
            this.viewModelFactory = viewModelFactory;
            viewModel = viewModelFactory.CreateUpdatingProgressViewModel(updatingDeviceID);
            InitializeComponent();

            Title = title;
            DescriptionText.Text = description;
            DataContext = viewModel;
        }

        /// <summary>
        /// Modal, so the caller is blocked until the update has finished.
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
            viewModelFactory.Destroy(viewModel);
        }
    }
}
