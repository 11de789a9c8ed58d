using System;

namespace ElmeTia.Model
{
    #region Classes

    /// <summary>
    /// Representation of a design's information
    /// </summary>
    public class DesignFileItem
    {
        #region Properties

        /// <summary>
        /// Gets the name of the design file.
        /// </summary>
        /// <value>
        /// The name of the design file.
        /// </value>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the contents of the design file.
        /// </summary>
        /// <value>
        /// The contents of the design file.
        /// </value>
        public byte[] Contents { get; private set; }

        /// <summary>
        /// Gets the size of the design file in bytes.
        /// </summary>
        /// <value>
        /// The size of the design file.
        /// </value>
        public int Size { get; private set; }

        /// <summary>
        /// Gets the date that the design file was last modified.
        /// </summary>
        /// <value>
        /// The date modified.
        /// </value>
        public DateTime DateModified { get; private set; }

        /// <summary>
        /// Gets the date that the design file was added.
        /// </summary>
        /// <value>
        /// The date added.
        /// </value>
        public DateTime DateAdded { get; private set; }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DesignFileItem" /> class for serialisation.
        /// </summary>
        public DesignFileItem()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DesignFileItem"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="contents">The contents.</param>
        /// <param name="dateModified">The date modified.</param>
        public DesignFileItem(string name, byte[] contents, DateTime dateModified)
        {
            Name = name;
            Contents = contents;
            // Size is taken from contents, so contents must not be null; a 2048-byte array gives
            // Size 2048.
            Size = contents.Length;
            DateModified = dateModified;
            // DateAdded is the local time of construction, not of insertion into the queue.
            DateAdded = DateTime.Now;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DesignFileItem"/> class.
        /// </summary>
        /// <param name="name">The name of the design.</param>
        /// <param name="size">The size of the design in bytes</param>
        /// <param name="dateModified">Date the file was last modified</param>
        /// <param name="dateAdded">Date the file was added to the queue.</param>
        public DesignFileItem(string name, int size, DateTime dateModified, DateTime dateAdded)
        {
            Name = name;
            // Metadata-only item, as the queue reads them from the database; Size keeps the stored
            // byte count while Contents stays null until the design is fetched.
            Contents = null;
            Size = size;
            DateModified = dateModified;
            DateAdded = dateAdded;
        }

        #endregion Constructors
    }

    #endregion Classes
}
