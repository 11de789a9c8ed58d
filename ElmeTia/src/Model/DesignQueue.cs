using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Data;
using ElmeTia.Logging;
using ElmeTia.Model.Database;
using ElmeTia.Utilities;

namespace ElmeTia.Model
{
    #region Classes

    /// <summary>
    /// The design queue 
    /// </summary>
    public class DesignQueue : IDesignQueue
    {
        #region Dependencies

        private readonly IDatabase database;
        private readonly IApplicationSettingsProvider appSettings;

        #endregion Dependencies

        #region Members

        /// <summary>
        /// The list of design file names 
        /// </summary>
        private readonly ObservableCollection<DesignFileItem> _designs;

        #endregion Members

        #region Properties

        /// <summary>
        /// Gets the designs.
        /// </summary>
        /// <value>
        /// The designs.
        /// </value>
        public IEnumerable<DesignFileItem> Designs => _designs;

        /// <summary>
        /// Gets the designs view.
        /// </summary>
        /// <value>
        /// The designs view.
        /// </value>
        public ICollectionView DesignsView { get; }

        /// <summary>
        /// Gets the count.
        /// </summary>
        /// <value>
        /// The count.
        /// </value>
        public int Count => _designs.Count;

        /// <summary>
        /// Gets the lock.
        /// </summary>
        /// <value>
        /// The lock.
        /// </value>
        public object Lock { get; }

        /// <summary>
        /// Gets or sets the remove on pull option.
        /// </summary>
        /// <value>
        /// The remove on pull option.
        /// Indicating a pulled design should be removed from the queue.
        /// </value>
        public bool RemoveOnPull
        {
            // Stored in application settings, so the option persists between runs.
            get => appSettings.DesignQueueDeleteOnPull;
            set
            {
                appSettings.DesignQueueDeleteOnPull = value;
                Log.Info($"Set 'Remove designs from queue on barcode request' option to {value}.");
            }
        }

        #endregion Properties

        #region Construction/Destruction

        /// <summary>
        /// Initializes a new instance of the <see cref="DesignQueue"/> class.
        /// </summary>
        public DesignQueue(IDatabase database, IApplicationSettingsProvider appSettings)
        {
            this.database = database;
            this.appSettings = appSettings;
            
            // Initialise the design queue
            _designs = new ObservableCollection<DesignFileItem>(database.ReadDesignsWithoutContents());
            
            // The default view is shared by every binding to _designs.
            // EnableCollectionSynchronization below lets WPF take Lock when reading the
            // collection, so every change to _designs must be made while holding Lock.
            DesignsView = CollectionViewSource.GetDefaultView(_designs);

            // Create a new lock
            Lock = new object();

            // Enable cross access synchronization
            BindingOperations.EnableCollectionSynchronization(_designs, Lock);
        }

        #endregion Construction/Destruction

        #region Methods

        /// <summary>
        /// Adds a design.
        /// </summary>
        /// <param name="design">The design item.</param>
        /// <returns>Whether successfully added</returns>
        public bool AddDesign(DesignFileItem design)
        {
            // The duplicate check and the add share one lock, so two callers can't both add the
            // same name.
            lock (Lock)
            {
                // If the design already exists, do not add it again.
                if (ContainsDesignWithName(design.Name))
                    throw new InvalidOperationException("Design '" + design.Name + "' already exists in the queue");

                _designs.Add(design);
                database.InsertDesign(design);
            }

            Log.Info(design.Name + " added to the design queue");

            // Never returns false; a duplicate throws instead.
            return true;
        }

        /// <summary>
        /// Adds a design cache file to the queue.
        /// </summary>
        /// <param name="fileContents">The file contents.</param>
        /// <param name="fileName">The file name.</param>
        /// <param name="dateModified">The date modified.</param>
        /// <returns>a value indicating whether the file was added, true if it was, false it if was already in the queue</returns>
        public bool AddDesign(MemoryStream fileContents, string fileName, DateTime dateModified)
        {
            // ToArray copies the stream's whole buffer regardless of its Position.
            lock (Lock)
            {
                // If the design already exists, do not add it again.
                if (ContainsDesignWithName(fileName))
                    throw new InvalidOperationException("Design '" + fileName + "' already exists in the queue");

                // No luck, add it the end.
                var newDesign = new DesignFileItem(fileName, fileContents.ToArray(), dateModified);
                _designs.Add(newDesign);
                database.InsertDesign(newDesign);
            }

            Log.Info(fileName + " added to the design queue");

            // Never returns false; a duplicate throws instead.
            return true;
        }

        /// <summary>
        /// Removes the specified item from the design queue.
        /// </summary>
        /// <param name="design">The item to be removed.</param>
        /// <returns>A value indicating whether the remove was successful.</returns>
        /// <exception cref="System.ArgumentNullException">design</exception>
        public bool Remove(DesignFileItem design)
        {
            // Matched by name below, so the passed item need not be the instance held in the
            // queue.
            if (design == null)
                throw new ArgumentNullException("design");

            lock (Lock)
            {
                // Locate the design that matches the given information.
                var designInfo = 
                    _designs.FirstOrDefault(trackedDesign => trackedDesign.Name == design.Name);

                if (designInfo == null)
                    throw new InvalidOperationException("Design does not exist in the queue");

                _designs.Remove(designInfo);
                // The database removal is given the caller's item, not the one found in the queue.
                database.RemoveDesign(design);
            }

            Log.Info(design.Name + " removed from the design queue");
            return true;
        }

        /// <summary>
        /// Get a design from file name.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <returns></returns>
        public DesignFileItem GetDesignFromFileName(string fileName)
        {
            lock (Lock)
            {
                // Matching here ignores case, unlike ContainsDesignWithName; fileName must not be
                // null.
                var designMatch = _designs.FirstOrDefault(design =>
                    fileName.Equals(design.Name, StringComparison.OrdinalIgnoreCase));

                if (designMatch == null)
                    return null;

                // Contents are loaded from the database on every call, even if the tracked item
                // already holds them. The loaded item then replaces the tracked one in the list.
                var design = database.GetDesignItem(designMatch.Name);
                
                // Update the designs with the newly retrieved files
                _designs[_designs.IndexOf(designMatch)] = design;
                
                return design;
            }
        }

        /// <summary>
        /// Determines whether [contains design with name].
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>Whether the queue contains a design matching the filename</returns>
        public bool ContainsDesignWithName(string fileName)
        {
            lock (Lock)
            {
                // Exact, case-sensitive comparison: "A.pes" and "a.pes" count as different
                // designs.
                return _designs.Any(designItem => designItem.Name == fileName);
            }
        }

        /// <summary>
        /// Clears the designs.
        /// </summary>
        public void Clear()
        {
            // The database is cleared before the list; if that throws, the list is left as it was.
            lock (Lock)
            {
                // Clear the database table
                database.ClearDesignTable();

                _designs.Clear();
            }
            
            Log.Info("Design queue cleared.");
        }

        #endregion Methods
    }

    #endregion Classes
}
