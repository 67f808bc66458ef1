/*
 * Runs a list of actions whenever a named event fires on the element this behavior is attached to.
 * OnAttachedTo finds the event by its name through reflection and hooks OnEvent to it, and
 * OnDetachingFrom unhooks it again. The behavior also copies the element's binding context and
 * passes it on to every action that is a BindableObject, so bindings on those actions resolve
 * against the element's view model. EventName must be set before the behavior is attached, because
 * the event is looked up only at that point.
 */
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using Xamarin.Forms;

namespace Quararel.Xamarin.Behaviors
{
    /// <summary>
    /// Runs its actions whenever the named event of the element it is attached to fires. The
    /// actions share the element's binding context, so their commands bind to its view model.
    /// </summary>
    [ContentProperty(nameof(Actions))]
    public class EventHandlerBehavior : Behavior<VisualElement>
    {
        VisualElement _AssociatedObject;
        EventInfo _EventInfo;
        Delegate _EventHandler;

        public static readonly BindableProperty EventNameProperty =
            BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventHandlerBehavior), null);

        public string EventName
        {
            get => (string)GetValue(EventNameProperty);
            set => SetValue(EventNameProperty, value);
        }

        public ObservableCollection<IAction> Actions { get; } = new ObservableCollection<IAction>();

        protected override void OnAttachedTo(VisualElement bindable)
        {
            base.OnAttachedTo(bindable);
            _AssociatedObject = bindable;
            // The element's context is copied here, and the handler subscribed next keeps it
            // current whenever the element's context changes.
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnBindingContextChanged;

            // GetRuntimeEvent also finds public events that are declared on base types of the
            // element.
            _EventInfo = bindable.GetType().GetRuntimeEvent(EventName)
                ?? throw new ArgumentException($"EventHandlerBehavior: no event '{EventName}' on {bindable.GetType().Name}.");
            // OnEvent takes (object, object), so delegate contravariance lets it fit any handler
            // type whose event arguments are a reference type, for example
            // EventHandler<TextChangedEventArgs>.
            _EventHandler = typeof(EventHandlerBehavior).GetTypeInfo().GetDeclaredMethod(nameof(OnEvent)).CreateDelegate(_EventInfo.EventHandlerType, this);
            _EventInfo.AddEventHandler(bindable, _EventHandler);
        }

        protected override void OnDetachingFrom(VisualElement bindable)
        {
            // _EventInfo stays null if OnAttachedTo threw before it found the event, so the
            // null-conditional skips the removal in that case.
            _EventInfo?.RemoveEventHandler(bindable, _EventHandler);
            bindable.BindingContextChanged -= OnBindingContextChanged;
            _AssociatedObject = null;
            base.OnDetachingFrom(bindable);
        }

        /// <summary>
        /// Runs each time BindingContext is set, including from the element handler below. Actions
        /// added after a change only receive the context at the next change.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var action in Actions)
            {
                if (action is BindableObject bindableAction)
                    SetInheritedBindingContext(bindableAction, BindingContext);
            }
        }

        /// <summary>
        /// Setting BindingContext here triggers the override above, and that override pushes the
        /// new context on to the actions.
        /// </summary>
        void OnBindingContextChanged(object sender, EventArgs e) => BindingContext = _AssociatedObject.BindingContext;

        /// <summary>
        /// The bool that each action returns is ignored here, so every action runs in turn.
        /// </summary>
        void OnEvent(object sender, object eventArgs)
        {
            foreach (var action in Actions)
                action.Execute(sender, eventArgs);
        }
    }
}
