/*
 * Forces a full collection, waits for finalizers, then collects again so objects released by those
 * finalizers are reclaimed too.
 */
using System;

namespace ElmeTia.ViewModel.Commands.Testing
{
    public class RunGarbageCollectorCommand : RelayCommand
    {
        public RunGarbageCollectorCommand()
        {
            execute = RunGC;
        }

        private void RunGC(object param)
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }
    }
}
