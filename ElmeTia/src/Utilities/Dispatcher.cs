/*
 * Holds the process-wide dispatcher, which starts as one that runs callbacks inline.
 */
using System.Windows;

namespace ElmeTia.Utilities
{
    public static class Dispatcher
    {
        public static IDispatcher TheDispatcher { get; set; } = new StandaloneDispatcher();
    }
}
