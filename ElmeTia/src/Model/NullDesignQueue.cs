using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows.Data;

namespace ElmeTia.Model
{
    /// <summary>
    /// The design queue of a product without the design-queue feature: it stays empty, adds are
    /// refused (false) and lookups find nothing.
    /// </summary>
    public class NullDesignQueue : IDesignQueue
    {
        private readonly ObservableCollection<DesignFileItem> designs = new ObservableCollection<DesignFileItem>();

        public NullDesignQueue()
        {
            DesignsView = CollectionViewSource.GetDefaultView(designs);
        }

        public IEnumerable<DesignFileItem> Designs => designs;

        public ICollectionView DesignsView { get; }

        public int Count => 0;

        public object Lock { get; } = new object();

        /// <summary>
        /// Always false; a value set is ignored.
        /// </summary>
        public bool RemoveOnPull
        {
            get => false;
            set { }
        }

        public bool AddDesign(DesignFileItem design) => false;

        public bool AddDesign(MemoryStream fileContents, string fileName, DateTime dateModified) => false;

        public DesignFileItem GetDesignFromFileName(string fileName) => null;

        public bool ContainsDesignWithName(string fileName) => false;

        public bool Remove(DesignFileItem design) => false;

        public void Clear()
        {
        }
    }
}
