/*
 * Storage configuration view model with boolean CanApplyChanges and ApplyChanges.
 */
namespace ElmeTia.ViewModel
{
    public interface IStorageConfigViewModel : IViewModel
    {
        bool CanApplyChanges();

        bool ApplyChanges();
    }
}
