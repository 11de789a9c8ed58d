using System.Windows.Input;

namespace ElmeTia.ViewModel.Commands
{
    /// <summary>
    /// Provides an API for creating RelayCommands.
    /// </summary>
    public interface IRelayCommandFactory
    {
        /// <summary>
        /// Creates a command of type T.
        /// </summary>
        /// <typeparam name="T">The generic type of the command.</typeparam>
        /// <returns>An initialised command of type T.</returns>
        T CreateCommand<T>() where T : ICommand;

        /// <summary>
        /// Destroys the provided command, performing necessary cleanup.
        /// </summary>
        /// <param name="command">The command to destroy.</param>
        void DestroyCommand<T>(T command) where T : ICommand;
    }
}
