/*
 * Removes a file or a whole directory tree when disposed, so it can wrap temporary output in a
 * using block. Dispose does not throw: a path with nothing at it and any deletion failure are only
 * logged.
 */
using ElmeTia.Logging;
using System;
using System.IO;

namespace ElmeTia.Utilities
{
    /// <summary>
    /// Deletes the given file or directory when this object is disposed.
    /// </summary>
    public class FileAutoDeleter : IDisposable
    {
        private readonly string filePath;

        public FileAutoDeleter(string filePath)
        {
            // A null path fails at construction rather than later at disposal.
            this.filePath = filePath ?? throw new ArgumentNullException(nameof(filePath));
        }

        public void Dispose()
        {
            try
            {
                // Files are checked first; a directory path falls through to a recursive delete
                // that removes its contents too.
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
                else if (Directory.Exists(filePath))
                {
                    Directory.Delete(filePath, true);
                }
                else
                {
                    // Reached when nothing exists at the path, for example on a second Dispose
                    // after the first one already deleted it.
                    Log.Error($"FileAutoDeleter can't handle object at {filePath}");
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex, $"Failed to clean up file: {filePath}");
            }
        }
    }
}
