/*
 * A step that EventHandlerBehavior runs with the event's sender and arguments.
 */
namespace Quararel.Xamarin.Behaviors
{
    public interface IAction
    {
        bool Execute(object sender, object parameter);
    }
}
