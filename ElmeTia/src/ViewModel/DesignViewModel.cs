/*
 * Wraps a design file item for listing and selection. It exposes the item's name, dates and size
 * unchanged and derives a file type label from the name.
 */
using DraneZa;
using System;
using System.IO;

namespace ElmeTia.ViewModel
{
    public sealed class DesignViewModel : ObservableObject, ISelectable
    {
        private bool _selected;

        public Model.DesignFileItem DesignItem { get; }

        public string Name => DesignItem.Name;

        /// <summary>
        /// Example: "rose.pes" gives ".pes", which is upper-cased to ".PES" and stripped of its dot
        /// to "PES". The resource word for file is then appended after a space.
        /// </summary>
        public string FileType => Path.GetExtension(Name).ToUpper().Replace(".", String.Empty) + " " + ResManager.GetString(StrKeys.IDS_FILE);

        public DateTime DateModified => DesignItem.DateModified;

        public DateTime DateAdded => DesignItem.DateAdded;

        public int Size => DesignItem.Size;

        public bool IsSelected
        {
            get => _selected;
            set => SetProperty(ref _selected, value, nameof(IsSelected));
        }

        public DesignViewModel(Model.DesignFileItem design)
        {
            DesignItem = design;
        }
    }
}
