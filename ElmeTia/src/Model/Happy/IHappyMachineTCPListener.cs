/*
 * Source of identified machine connections; ConnectionInitiated fires per machine once
 * StartListening has run.
 */
using System;
using System.Threading;

namespace ElmeTia.Model.Happy
{
    public interface IHappyMachineTCPListener : IDisposable
    {
        event EventHandler<ConnectionInitiatedEventArgs> ConnectionInitiated;
        void StartListening(CancellationToken token);
    }
}
