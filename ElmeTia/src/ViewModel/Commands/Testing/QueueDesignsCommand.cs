/*
 * Lets the user pick several files and adds each to the design queue as an in-memory copy, with
 * its file name and last write time. Each file is handled on its own. A queue rejection with
 * InvalidOperationException logs its message, any other failure logs the exception, and the loop
 * moves on to the next file.
 */
using ElmeTia.Logging;
using ElmeTia.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace ElmeTia.ViewModel.Commands.Testing
{
    public class QueueDesignsCommand : RelayCommand
    {
        private readonly IDesignQueue designQueue;

        public QueueDesignsCommand(IDesignQueue designQueue)
        {
            this.designQueue = designQueue;
            execute = QueueDesigns;
        }

        private void QueueDesigns(object param)
        {
            using (OpenFileDialog ofd = new OpenFileDialog() { Multiselect = true })
            {
                var results = ofd.ShowDialog();
                if (results == DialogResult.OK)
                {
                    foreach (string file in ofd.FileNames)
                    {
                        try
                        {
                            using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read))
                            {
                                // The file is copied fully into memory so the queue gets data that
                                // stays readable after the file stream is closed.
                                MemoryStream ms = new MemoryStream();
                                fs.CopyTo(ms);

                                try
                                {
                                    // The MemoryStream is handed to the queue and not disposed
                                    // here.
                                    designQueue.AddDesign(ms, Path.GetFileName(file), File.GetLastWriteTime(file));
                                }
                                catch (InvalidOperationException exception)
                                {
                                    Log.Error(exception.Message);
                                    continue;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Exception(ex, "");
                            continue;
                        }
                    }
                }
            }
        }
    }
}
