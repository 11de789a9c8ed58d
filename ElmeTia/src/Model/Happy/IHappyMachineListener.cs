using System;
using System.Threading;

namespace ElmeTia.Model.Happy
{
    /// <summary>
    /// Raises ConnectionInitiated with a client for each Happy machine that connects after
    /// StartListening.
    /// </summary>
    public interface IHappyMachineListener
    {
        event EventHandler<IHappyMachineClient> ConnectionInitiated;

        void StartListening(CancellationToken token);
    }
}
