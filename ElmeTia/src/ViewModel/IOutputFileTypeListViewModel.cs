/*
 * Lists output file type view models and tracks the selected one, with change notifications.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace ElmeTia.ViewModel
{
    public interface IOutputFileTypeListViewModel : IViewModel, INotifyPropertyChanged
    {
        OutputFileTypeViewModel SelectedOutputFileType { get; set; }
        List<OutputFileTypeViewModel> OutputFileTypes { get; }
    }
}
