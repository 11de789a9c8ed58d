// Stand-in for WPF's System.ComponentModel.ICollectionView (WindowsBase), for its identity only:
// the program's IDeviceManager and IDesignQueue name it, and the test doubles of those interfaces
// return no view. The members of WPF's interface are left out, as nothing here calls them.
using System.Collections;
using System.Collections.Specialized;

namespace System.ComponentModel
{
    public interface ICollectionView : IEnumerable, INotifyCollectionChanged
    {
    }
}
