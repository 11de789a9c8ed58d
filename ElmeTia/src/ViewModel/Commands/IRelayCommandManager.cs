using System;
using System.Threading.Tasks;
using System.Windows.Input;
using ElmeTia.ViewModel.Commands;

namespace ElmeTia.ViewModel.Commands
{
    /// <summary>
    /// An API for updating and running command instances.
    /// </summary>
    public interface IRelayCommandManager : IDisposable
    {
        /// <summary>
        /// Checks whether the command can be executed, and executes it if possible,
        /// with null as the param.
        /// </summary>
        /// <typeparam name="TCommand">Generic type for the command.</typeparam>
        bool RunCommand<TCommand>() where TCommand : RelayCommand<object>;

        /// <summary>
        /// Checks whether the command can be executed, and executes it if possible.
        /// </summary>
        /// <typeparam name="TCommand">Generic type for the command (and arg).</typeparam>
        /// <param name="param">The parameter to pass to the handler.</param>
        bool RunCommand<TCommand, TArg>(TArg param) where TCommand : RelayCommand<TArg>;

        /// <summary>
        /// Executes the command asynchronously if possible, with null as a param.
        /// </summary>
        /// <typeparam name="TCommand">Generic type for the command (and arg).</typeparam>
        Task<bool> RunCommandAsync<TCommand>() where TCommand : IAsyncCommand;

        /// <summary>
        /// Executes the command asynchronously if possible.
        /// </summary>
        /// <typeparam name="TCommand">Generic type for the command (and arg).</typeparam>
        /// <param name="param">The parameter to pass to the handler.</param>
        Task<bool> RunCommandAsync<TCommand, TArg>(TArg param) where TCommand : IAsyncCommand;

        /// <summary>
        /// Checks whether a callback command can be executed, and if possible, executes it.
        /// </summary>
        /// <typeparam name="TCommand">The generic type of the command.</typeparam>
        /// <param name="param">The parameter to pass the callback.</param>
        bool RunCallbackCommand<TCommand, TArg>(TArg param) where TCommand : CallbackRelayCommand<TArg>;

        /// <summary>
        /// Checks whether a callback command can be executed with null as the parameter,
        /// and if possible, then does so.
        /// </summary>
        /// <typeparam name="TCommand">The generic type of the command, not an argument.</typeparam>
        bool RunCallbackCommand<TCommand>() where TCommand : CallbackRelayCommand<object>;
        /// <summary>
        /// Unlike the other Run overloads, this one hands back the callback's TResult instead of a
        /// bool. C# cannot infer TCommand or TResult from the argument, and generic inference is
        /// all or nothing, so callers write all three type arguments, as in
        /// RunCallbackCommand&lt;TCommand, string, bool&gt;(value). TCommand must be a
        /// CallbackRelayCommand&lt;TArg, TResult&gt;. The parameterless overloads pass null, so
        /// they accept only commands typed on object. Commands with any other argument type need
        /// the overloads that take a param.
        /// </summary>
        TResult RunCallbackCommand<TCommand, TArg, TResult>(TArg param) where TCommand : CallbackRelayCommand<TArg, TResult>;
        /// <summary>
        /// Makes a command of the provided type.
        /// </summary>
        /// <typeparam name="T">The type of the command.</typeparam>
        /// <returns>The initialised command.</returns>
        T MakeCommand<T>() where T : ICommand;

        /// <summary>
        /// Makes a command of the provided type, owner
        /// provides a means of updating stale commands.
        /// </summary>
        /// <param name="owner">The owner of the command.</param>
        /// <typeparam name="T">The type of the command.</typeparam>
        /// <returns>The initialised command.</returns>
        T MakeCommand<T>(IViewModel owner) where T : ICommand;

        /// <summary>
        ///     Release all commands that are owned by the provided owner.
        /// </summary>
        /// <param name="owner">The ViewModel that owns the provided commands.</param>
        void ReleaseCommands(IViewModel owner);

        /// <summary>
        ///     Release the provided command.
        /// </summary>
        /// <param name="command">The command to release.</param>
        void ReleaseCommand(ICommand command);
    }
}
