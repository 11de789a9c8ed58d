/*
 * Contract for a queue of design files. It exposes the queue both as a sequence and as a
 * collection view, with a shared lock object for access.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.IO;
using ElmeTia.Logging;
using ElmeTia.Model.DeviceAPI;
using ElmeTia.Model.SFTP;
using Microsoft.EntityFrameworkCore;

namespace ElmeTia.Model
{
    public interface IDesignQueue
    {
        IEnumerable<DesignFileItem> Designs { get; }
        ICollectionView DesignsView { get; }
        int Count { get; }
        object Lock { get; }

        bool RemoveOnPull { get; set; }

        bool AddDesign(DesignFileItem design);
        /// <summary>
        /// Builds the queue entry from raw contents, a file name and a modification date instead of
        /// taking a ready item.
        /// </summary>
        bool AddDesign(MemoryStream fileContents, string fileName, DateTime dateModified);
        DesignFileItem GetDesignFromFileName(string fileName);
        bool ContainsDesignWithName(string fileName);
        bool Remove(DesignFileItem design);
        void Clear();
    }
}
