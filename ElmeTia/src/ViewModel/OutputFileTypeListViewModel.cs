/*
 * Lists the output file types available for a machine connection type and chooses which one starts
 * selected. The list comes from the interop interface, with each entry wrapped in a view model. A
 * saved default is matched first by full equality, then by file extension alone. When there is no
 * saved default or no match, a per-connection-type fallback is used.
 */
using ElmeTia.Model;
using ElmeTia.Model.Interop;
using System.Collections.Generic;
using System.Linq;

namespace ElmeTia.ViewModel
{
    public class OutputFileTypeListViewModel : ObservableObject, IOutputFileTypeListViewModel
    {
        public List<OutputFileTypeViewModel> OutputFileTypes { get; }

        private OutputFileTypeViewModel _selectedOutputFileType;

        public OutputFileTypeViewModel SelectedOutputFileType
        {
            get { return _selectedOutputFileType; }
            set { SetProperty(ref _selectedOutputFileType, value); }
        }
        public OutputFileTypeListViewModel(MachineConnectionType machineConnectionType, OutputFileTypeData defaultOutputFileType, INativeInteropInterface interopInterface)
        {
            OutputFileTypes = interopInterface.GetOutputFileTypes(machineConnectionType).Select(oft => new OutputFileTypeViewModel(oft)).ToList();
            // A null default and `OutputFileTypeData.Empty` are both treated as no saved choice.
            if (defaultOutputFileType == null || defaultOutputFileType.Equals(OutputFileTypeData.Empty))
            {
                SelectedOutputFileType = GetDefaultSelection(machineConnectionType);
            }
            else
            {
                OutputFileTypeViewModel defaultOFT = OutputFileTypes.FirstOrDefault(oftvm => oftvm.Model.Equals(defaultOutputFileType));

                // If full equality check fails, try checking file extensions
                if (defaultOFT == null)
                {
                    // Matches the first entry whose extension equals the saved one, even if other
                    // fields differ.
                    defaultOFT = OutputFileTypes.FirstOrDefault(oft => oft.Extension == defaultOutputFileType.Extension);
                }

                if (defaultOFT != null)
                {
                    SelectedOutputFileType = defaultOFT;
                }
                else
                {
                    SelectedOutputFileType = GetDefaultSelection(machineConnectionType);
                }
            }
        }

        private OutputFileTypeViewModel GetDefaultSelection(MachineConnectionType machineConnectionType)
        {
            // One connection type prefers ".PES" and otherwise falls back to the first entry.
            if (machineConnectionType == MachineConnectionType.BrotherMachine)
                return OutputFileTypes.FirstOrDefault(oft => oft.Extension == ".PES") ?? OutputFileTypes.First();
            else if (machineConnectionType == MachineConnectionType.HappyMachine)
                return OutputFileTypes.FirstOrDefault(oft => oft.Extension == ".TAP");
            else
                return OutputFileTypes.First();
        }
    }
}
