using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using ElmeTia.Model;

namespace ElmeTia.Tests.Support
{
    /// <summary>
    /// Stands for DesignQueue, which builds a WPF collection view and cannot run here: the designs
    /// in a list, names compared exactly when adding and ignoring case when fetching, as the queue
    /// does.
    /// </summary>
    public class DesignQueueDouble : IDesignQueue
    {
        private readonly List<DesignFileItem> designs = new List<DesignFileItem>();

        public IEnumerable<DesignFileItem> Designs => designs;
        public ICollectionView DesignsView => null;
        public int Count => designs.Count;
        public object Lock { get; } = new object();
        public bool RemoveOnPull { get; set; }

        public bool AddDesign(DesignFileItem design)
        {
            designs.Add(design);
            return true;
        }

        public bool AddDesign(MemoryStream fileContents, string fileName, DateTime dateModified) => AddDesign(new DesignFileItem(fileName, fileContents.ToArray(), dateModified));

        public DesignFileItem GetDesignFromFileName(string fileName) => designs.FirstOrDefault(design => fileName.Equals(design.Name, StringComparison.OrdinalIgnoreCase));

        public bool ContainsDesignWithName(string fileName) => designs.Any(design => design.Name == fileName);

        public bool Remove(DesignFileItem design) => designs.RemoveAll(item => item.Name == design.Name) > 0;

        public void Clear() => designs.Clear();
    }
}
