/*
 * Creates commands through a factory and either runs them once or keeps them per owning view
 * model. The Run methods make a command, check CanExecute, execute it if allowed, and return it to
 * the factory's DestroyCommand. They return whether the command could run, or for callback
 * commands the value from CommandCompleted. MakeCommand with an owner records the command so that
 * ReleaseCommands or Dispose can destroy it later.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using ElmeTia.Utilities;

namespace ElmeTia.ViewModel.Commands
{
    public class RelayCommandManager : IRelayCommandManager
    {
        private readonly IRelayCommandFactory relayCommandFactory;
        /// <summary>
        /// Holds the commands made for each owner view model. An owner's list is created on first
        /// use and removed by ReleaseCommands.
        /// </summary>
        private readonly Dictionary<IViewModel, List<ICommand>> commands;

        public RelayCommandManager(IRelayCommandFactory relayCommandFactory)
        {
            this.relayCommandFactory = relayCommandFactory;
            commands = new Dictionary<IViewModel, List<ICommand>>();
        }

        public bool RunCommand<TCommand, TArg>(TArg param) where TCommand : RelayCommand<TArg>
        {
            var command = MakeCommand<TCommand>();
            var canExecute = command.CanExecute(param);

            if (canExecute)
            {
                command.Execute(param);
            }

            ReleaseCommand(command);

            // This is CanExecute's answer, not whether the work succeeded.
            return canExecute;
        }

        public bool RunCommand<TCommand>() where TCommand : RelayCommand<object>
        {
            return RunCommand<TCommand, object>(null);
        }

        public async Task<bool> RunCommandAsync<TCommand, TArg>(TArg param) where TCommand : IAsyncCommand
        {
            var command = MakeCommand<TCommand>();
            var canExecute = command.CanExecute(param);

            if (canExecute)
            {
                // Unlike RunCommand, the async work is awaited before the command is released.
                await command.ExecuteAsync(param);
            }

            ReleaseCommand(command);

            return canExecute;
        }

        public Task<bool> RunCommandAsync<TCommand>() where TCommand : IAsyncCommand
        {
            return RunCommandAsync<TCommand, object>(null);
        }

        public TResult RunCallbackCommand<TCommand, TArg, TResult>(TArg args) where TCommand : CallbackRelayCommand<TArg, TResult>
        {
            TResult result = default(TResult);
            // If the command can't execute or never raises CommandCompleted, default(TResult) is
            // returned, such as false for bool commands.
            void CaptureResult(object sender, CommandCompletedEventArgs<TResult> e) { result = e.ReturnValue; }

            var command = MakeCommand<TCommand>();
            command.CommandCompleted += CaptureResult;

            if (command.CanExecute(args))
            {
                // Only a completion raised during this Execute call is captured, because the
                // handler is detached right after it.
                command.Execute(args);
            }

            command.CommandCompleted -= CaptureResult;
            ReleaseCommand(command);

            return result;
        }

        public bool RunCallbackCommand<TCommand, TArg>(TArg args) where TCommand : CallbackRelayCommand<TArg>
        {
            return RunCallbackCommand<TCommand, TArg, bool>(args);
        }

        public bool RunCallbackCommand<TCommand>() where TCommand : CallbackRelayCommand<object>
        {
            return RunCallbackCommand<TCommand, object, bool>(null);
        }

        /// <summary>
        /// A command made without an owner isn't tracked, so the caller must pass it to
        /// ReleaseCommand.
        /// </summary>
        public T MakeCommand<T>() where T : ICommand
        {
            return relayCommandFactory.CreateCommand<T>();
        }

        public T MakeCommand<T>(IViewModel owner) where T : ICommand
        {
            // Example: two calls with the same owner put both commands in one list, and a single
            // ReleaseCommands(owner) destroys both.
            if (!commands.ContainsKey(owner))
            {
                commands.Add(owner, new List<ICommand>());
            }

            T command = MakeCommand<T>();
            commands[owner].Add(command);

            return command;
        }

        public void ReleaseCommands(IViewModel owner)
        {
            if (!commands.ContainsKey(owner))
            {
                return;
            }

            foreach (var command in commands[owner])
            {
                ReleaseCommand(command);
            }

            commands.Remove(owner);
        }

        /// <summary>
        /// Hands the command to the factory's DestroyCommand.
        /// </summary>
        public void ReleaseCommand(ICommand command)
        {
            relayCommandFactory.DestroyCommand(command);
        }

        /// <summary>
        /// Destroys every owned command and empties the table. Commands made without an owner
        /// aren't in the table and are left alone.
        /// </summary>
        public void Dispose()
        {
            foreach (var owner in commands)
            {
                foreach (var command in owner.Value)
                {
                    relayCommandFactory.DestroyCommand(command);
                }
            }

            commands.Clear();
        }
    }
}
