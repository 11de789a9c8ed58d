/*
 * Holds one downloaded file and any companion files as raw bytes, and exposes their names with
 * base64-encoded content for the XML query response.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElmeTia.Model.HTTPSServer
{
    public class DownloadGroup
    {
        readonly struct FileGroup
        {
            public readonly string fileName;
            public readonly byte[] rawContent;

            public FileGroup(string name, byte[] content)
            {
                fileName = name;
                rawContent = content;
            }
        }

        private readonly FileGroup parent;
        private readonly List<FileGroup> children;

        public string ParentName => parent.fileName;
        public string ParentContent => Convert.ToBase64String(parent.rawContent);

        /// <summary>
        /// Encoding happens on each access, so every enumeration of Children re-encodes every
        /// child, and each ParentContent read re-encodes the parent.
        /// </summary>
        public IEnumerable<(string fileName, string base64Content)> Children => children.Select(child => (child.fileName, Convert.ToBase64String(child.rawContent)));

        public DownloadGroup((string, byte[]) parentPair)
        {
            parent = new FileGroup(parentPair.Item1, parentPair.Item2);
            children = new List<FileGroup>();
        }

        public DownloadGroup((string, byte[]) parentPair, IEnumerable<(string, byte[])> childPairs)
        {
            parent = new FileGroup(parentPair.Item1, parentPair.Item2);
            // The child sequence is enumerated once here into a list, so a lazy sequence is fully
            // evaluated during construction.
            children = new List<FileGroup>(childPairs.Select((childPair) => new FileGroup(childPair.Item1, childPair.Item2)));
        }
    }
}
