/*
 * Reads once, in the constructor, whether the product has the HappyLAN design-transfer feature;
 * the stored value does not follow later feature changes.
 */
using System.Net.NetworkInformation;
using ElmeTia.Model;
using ElmeTia.Model.Product;
using ElmeTia.ViewModel;
namespace ElmeTia.ViewModel
{
    internal sealed class MachineConnectionHelpViewModel : IMachineConnectionHelpViewModel
    {
        public bool HappyLANSupported { get; }

        public MachineConnectionHelpViewModel(IProdDiff prodDiff)
        {
            HappyLANSupported = prodDiff.HasFeature(ProductFeature.FEATURE_HAPPYLAN_DESIGN_TRANSFER);
        }
    }
}
