/*
 * Pairs a fixed operation string with an IsSelected flag. The flag is set through SetProperty, so
 * subscribers to PropertyChanged, such as TestViewModel, can react when the selection changes.
 */
namespace ElmeTia.ViewModel
{
    public class CommandOperation : ObservableObject, ISelectable
    {
        private bool _isSelected;

        public string OperationString { get; }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }

            set
            {
                SetProperty(ref _isSelected, value);
            }
        }

        public CommandOperation(string operation, bool isSelected = false)
        {
            OperationString = operation;
            IsSelected = isSelected;
        }
    }
}
