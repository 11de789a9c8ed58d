/*
 * Marks every item of a collection as selected. The command is enabled only for a non-null,
 * non-empty collection. An item that isn't ISelectable makes Cast throw while counting.
 */
using System.Collections;
using System.Linq;

namespace ElmeTia.ViewModel.Commands
{
    public class SelectAllCommand : RelayCommand<IEnumerable>
    {
        public SelectAllCommand()
        {
            execute = SelectAll;
            canExecute = CanSelectAll;
        }

        private bool CanSelectAll(IEnumerable collection)
        {
            return collection?.Cast<ISelectable>().Count() > 0;
        }

        private void SelectAll(IEnumerable collection)
        {
            foreach (ISelectable item in collection.Cast<ISelectable>())
            {
                item.IsSelected = true;
            }
        }
    }
}
