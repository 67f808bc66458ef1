/*
 * An IAction that forwards an event to a bindable ICommand. Because it is a BindableObject, it
 * receives the binding context that EventHandlerBehavior hands down, so Command can bind to a
 * view-model command.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Quararel.Xamarin.Behaviors
{
    /// <summary>
    /// Executes Command, with the event's arguments as parameter, when it can execute.
    /// </summary>
    public class InvokeCommandAction : BindableObject, IAction
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(InvokeCommandAction), null);

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        /// <summary>
        /// Returns false without running anything when no command is bound or when CanExecute
        /// rejects the event arguments.
        /// </summary>
        public bool Execute(object sender, object parameter)
        {
            if (Command == null || !Command.CanExecute(parameter))
                return false;
            Command.Execute(parameter);
            return true;
        }
    }
}
