/*
 * Pairs one machine connection with a RemoveMachineCommand that the relay command manager creates
 * with this instance as owner; Dispose hands the same owner back, so the manager releases that
 * command.
 */
using ElmeTia.ViewModel.Commands;
namespace ElmeTia.ViewModel
{
    public class DeleteMachineViewModel : IDeleteMachineViewModel
    {
        private readonly IRelayCommandManager relayCommandManager;
        public IMachineConnectionViewModel MachineVM { get; }
        public RemoveMachineCommand RemoveMachineCommand { get; }

        public DeleteMachineViewModel(IMachineConnectionViewModel machineVM, IRelayCommandManager relayCommandManager)
        {
            this.relayCommandManager = relayCommandManager;
            this.MachineVM = machineVM;
            this.RemoveMachineCommand = relayCommandManager.MakeCommand<RemoveMachineCommand>(this);
        }

        public void Dispose()
        {
            relayCommandManager.ReleaseCommands(this);
        }
    }
}
