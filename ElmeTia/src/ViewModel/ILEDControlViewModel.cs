using System.Collections.Generic;
using System.Windows.Input;

namespace ElmeTia.ViewModel
{
    /// <summary>
    /// LED settings of the test window. Both commands take the target DeviceModel.
    /// </summary>
    public interface ILEDControlViewModel : IViewModel
    {
        int Red { get; set; }

        int Blue { get; set; }

        int Green { get; set; }

        int OnTime { get; set; }

        int OffTime { get; set; }

        List<LEDTypeViewModel> LEDTypes { get; }

        List<LEDModeViewModel> LEDModes { get; }

        ICommand SetLEDsCommand { get; }

        ICommand RollbackLEDsCommand { get; }
    }
}
