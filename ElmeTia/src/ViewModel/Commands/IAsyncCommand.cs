using System.Threading.Tasks;
using System.Windows.Input;

namespace ElmeTia.ViewModel.Commands
{
    /// <summary>
    /// Provides an API for running an asynchronous command.
    /// </summary>
    /// <remarks>Not a RelayCommand because there are other uses for async commands.</remarks>
    public interface IAsyncCommand : ICommand
    {
        /// <summary>
        /// Asynchronously executes the command.
        /// </summary>
        /// <param name="parameter">Parameter.</param>
        /// <returns>A task executing the command asynchronously.</returns>
        Task ExecuteAsync(object parameter);
    }
}
