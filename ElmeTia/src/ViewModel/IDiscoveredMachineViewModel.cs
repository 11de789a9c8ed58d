/*
 * Describes a discovered machine: fixed ID, name and brand, with an editable model, head and
 * needle counts, rotation flag and output file type.
 */
using ElmeTia.Model;

namespace ElmeTia.ViewModel
{
    public interface IDiscoveredMachineViewModel
    {
        string ID { get; }
        string MachineName { get; }
        OutputFileTypeViewModel OutputFileTypeVM { get; set; }
        string MachineBrand { get; }
        string MachineModel { get; set; }
        int HeadsCount { get; set; }
        int NeedlesCount { get; set; }
        bool RotateDesign { get; set; }
    }
}
