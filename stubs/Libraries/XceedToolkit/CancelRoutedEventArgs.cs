// Stand-in for the Xceed.Wpf.Toolkit library, written from this program's calls.
// Covers: Xceed.Wpf.Toolkit.Core.CancelRoutedEventArgs (Cancel) and its handler delegate.
using System;
using System.Windows;

namespace Xceed.Wpf.Toolkit.Core
{
    public delegate void CancelRoutedEventHandler(object sender, CancelRoutedEventArgs e);

    /// <summary>
    /// Routed event data a handler can use to stop the action being announced.
    /// </summary>
    public class CancelRoutedEventArgs : RoutedEventArgs
    {
        public CancelRoutedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source)
        {
        }

        /// <summary>
        /// Set to true to stop the action.
        /// </summary>
        public bool Cancel { get; set; }

        protected override void InvokeEventHandler(Delegate genericHandler, object genericTarget)
        {
            ((CancelRoutedEventHandler)genericHandler)(genericTarget, this);
        }
    }
}
