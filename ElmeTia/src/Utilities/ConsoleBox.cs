using System;
using System.IO;
using System.Text;
using System.Windows.Controls;

namespace ElmeTia.Utilities
{
    /// <summary>
    /// Writes console output to a TextBox
    /// </summary>
    public class ConsoleBox : TextWriter
    {
        private readonly TextBox textBox;
        private readonly TextWriter prevOut;
        private readonly TextWriter prevErr;

        /// <summary>
        /// Ensures we only output UTF-8 characters.
        /// </summary>
        /// <value>
        /// The encoding constant.
        /// </value>
        public override Encoding Encoding => Encoding.UTF8;

        /// <summary>
        /// Initialises a new instance of the <see cref="ConsoleBox"/> class.
        /// </summary>
        /// <param name="output">The TextBox to output to.</param>
        public ConsoleBox(TextBox output)
        {
            textBox = output;
            // The previous writers are saved before redirecting so Dispose can put them back;
            // nested boxes restore in reverse order.
            prevOut = Console.Out;
            prevErr = Console.Error;
            // Standard output and standard error both go to the same TextBox.
            Console.SetOut(this);
            Console.SetError(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Console.SetOut(prevOut);
                Console.SetError(prevErr);
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Writes the line to the TextBox </summary>
        /// <param name="value">The value.</param>
        public override void WriteLine(string value)
        {
            //write to our underlying textwriter
            base.Write(value);

            // Append text on the UI thread.
            textBox.Dispatcher.BeginInvoke(() =>
            {
                // determine whether we should automatically scroll downwards to the most recent log message as more appear
                var autoScroll = textBox.CaretIndex == textBox.Text.Length;
                
                //output our message
                textBox.AppendText(value);
                // Runs on the UI thread after WriteLine has returned, since BeginInvoke only
                // queues it; queued messages are appended in call order.
                textBox.AppendText("\n");

                // Auto-scroll only if the caret was at the end before appending; a user who moved
                // the caret keeps their position.
                if (!autoScroll)
                {
                    return;
                }

                // Moving the caret to the new end keeps the next message auto-scrolling too.
                textBox.CaretIndex = textBox.Text.Length;
                textBox.ScrollToEnd();
            });
        }
    }
}
