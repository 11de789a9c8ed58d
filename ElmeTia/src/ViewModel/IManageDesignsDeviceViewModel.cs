using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ElmeTia.ViewModel
{
    /// <summary>
    /// One device's file system over SFTP, as listed in the manage designs window.
    /// </summary>
    public interface IManageDesignsDeviceViewModel : IViewModel, IDisposable
    {
        ObservableCollection<SftpFileViewModel> FileCollection { get; }

        IEnumerable<SftpFileViewModel> SelectedFiles { get; }

        string Name { get; }

        string ID { get; }

        string WorkingDirectory { get; }
    }
}
