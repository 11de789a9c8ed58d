/*
 * Wraps one output file type record, exposing its description and extension and marking it
 * selectable only when the extension is non-empty.
 */
using ElmeTia.Model;

namespace ElmeTia.ViewModel
{
    public class OutputFileTypeViewModel : IViewModel
    {
        public OutputFileTypeData Model { get; }

        public string Description
        {
            get { return Model.Description; }
        }

        public string Extension
        {
            get { return Model.Extension; }
        }

        public bool IsSelectable { get; }

        public OutputFileTypeViewModel(OutputFileTypeData model)
        {
            Model = model;
            // A null or empty extension makes the entry unselectable; a null model throws here.
            IsSelectable = !string.IsNullOrEmpty(model.Extension);
        }
    }
}
