/*
 * Selectable memory-size entry: a byte count, its label, and a flag marking the one entry whose
 * size the user types in.
 */
using ElmeTia.Model;

namespace ElmeTia.ViewModel
{
    public class MemoryOption : ObservableObject, ISelectable
    {
        /// <summary>
        /// Size in bytes. For the custom entry, this is the size it was constructed with.
        /// </summary>
        public int Bytes { get; }

        public string DisplayString { get; }

        public bool IsSelected { get; set; }

        public bool IsCustom { get; }

        public MemoryOption(int bytes, string displayString, bool isCustom = false)
        {
            Bytes = bytes;
            DisplayString = displayString;
            IsCustom = isCustom;
        }
    }
}
