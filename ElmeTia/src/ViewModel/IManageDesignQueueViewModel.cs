using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace ElmeTia.ViewModel
{
    /// <summary>
    /// Design queue tab: the queued designs as bindable wrappers, and the commands acting on them.
    /// </summary>
    public interface IManageDesignQueueViewModel : IViewModel, IDisposable
    {
        ObservableCollection<DesignViewModel> Designs { get; }

        IEnumerable<DesignViewModel> SelectedDesigns { get; }

        bool RemoveOnPull { get; set; }

        ICommand SelectAllCommand { get; }

        ICommand DeleteCommand { get; }
    }
}
