/*
 * Design-time list of output file types with two entries, one of them the empty type, where the
 * first is preselected.
 */
using ElmeTia.Model;
using System.Collections.Generic;

namespace ElmeTia.ViewModel.DesignTimeViewModels
{
    /// <summary>
    /// Implements IViewModel directly instead of deriving from DesignTimeViewModel, so it performs
    /// no design resource setup.
    /// </summary>
    public class DesignTimeOutputFileTypeListViewModel : IViewModel
    {
        public List<OutputFileTypeViewModel> OutputFileTypes { get; }
        
        public OutputFileTypeViewModel SelectedOutputFileType { get; set; }

        public DesignTimeOutputFileTypeListViewModel()
        {
            OutputFileTypes = new List<OutputFileTypeViewModel>()
            {
                new OutputFileTypeViewModel(new OutputFileTypeData("BERNINA (*.EXP)",".EXP")),
                new OutputFileTypeViewModel(OutputFileTypeData.Empty),
            };

            SelectedOutputFileType = OutputFileTypes[0];
        }
    }
}
