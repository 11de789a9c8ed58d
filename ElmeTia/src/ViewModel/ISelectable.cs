/*
 * Marks an object whose selected state can be read and set.
 */
namespace ElmeTia.ViewModel
{
    public interface ISelectable
    {
        bool IsSelected { get; set; }
    }
}
