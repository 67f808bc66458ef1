// Stands in for Xamarin.CommunityToolkit's async commands (Xamarin.CommunityToolkit.ObjectModel).
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.CommunityToolkit.ObjectModel
{
    public interface IAsyncCommand : ICommand
    {
        Task ExecuteAsync();

        void RaiseCanExecuteChanged();
    }

    public interface IAsyncCommand<T> : ICommand
    {
        Task ExecuteAsync(T parameter);

        void RaiseCanExecuteChanged();
    }

    public class AsyncCommand : IAsyncCommand
    {
        private readonly Func<Task> _Execute;
        private readonly Func<bool> _CanExecute;

        public AsyncCommand(Func<Task> execute, Func<bool> canExecute = null)
        {
            // A null execute is stored as is and fails only when run; the toolkit's AsyncCommand
            // throws ArgumentNullException at construction.
            _Execute = execute;
            _CanExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => _CanExecute?.Invoke() ?? true;

        public Task ExecuteAsync() => _Execute();

        // Fire and forget, as the toolkit does: a failure surfaces on the caller's context.
        public async void Execute(object parameter) => await ExecuteAsync();

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public class AsyncCommand<T> : IAsyncCommand<T>
    {
        private readonly Func<T, Task> _Execute;

        public AsyncCommand(Func<T, Task> execute)
        {
            _Execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Always true here; unlike the toolkit's generic AsyncCommand, this stub cannot take a
        /// can-execute check.
        /// </summary>
        public bool CanExecute(object parameter) => true;

        public Task ExecuteAsync(T parameter) => _Execute(parameter);

        public async void Execute(object parameter) => await ExecuteAsync((T)parameter);

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
