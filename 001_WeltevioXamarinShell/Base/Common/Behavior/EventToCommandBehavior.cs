/*
 * Bridges a view event to a command by reflection: on attach it finds the event named EventName on
 * the view's runtime type, wraps OnEvent in a delegate of that event's handler type and subscribes
 * it, and on detach removes that same delegate. It copies the view's binding context into itself
 * and follows later changes, so a bound Command tracks the page's view model. EventName must name
 * an event of the view before attaching.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace Weltevio.Xamarin.Base.Common.Behavior
{
    /// <summary>
    /// Runs Command when the view raises the event named EventName; the command's parameter is the
    /// event's arguments passed through EventArgsConverter. The behavior takes the view's binding
    /// context, so Command can be bound to the page's view model.
    /// </summary>
    public class EventToCommandBehavior : Behavior<View>
    {
        #region Fields

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));

        private View _view;
        private EventInfo _eventInfo;
        private Delegate _handler;

        #endregion

        #region Properties

        public string EventName { get; set; }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public IValueConverter EventArgsConverter { get; set; }

        #endregion

        #region Methods

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            _view = bindable;
            // A behavior does not inherit its view's context, so it is copied here;
            // OnViewBindingContextChanged keeps it current.
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnViewBindingContextChanged;

            _eventInfo = bindable.GetType().GetRuntimeEvent(EventName);
            // OnEvent's object parameters let one method stand in for any event whose arguments
            // are a reference type.
            _handler = GetType().GetTypeInfo().GetDeclaredMethod(nameof(OnEvent)).CreateDelegate(_eventInfo.EventHandlerType, this);
            _eventInfo.AddEventHandler(bindable, _handler);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            _eventInfo.RemoveEventHandler(bindable, _handler);
            bindable.BindingContextChanged -= OnViewBindingContextChanged;
            _view = null;
            base.OnDetachingFrom(bindable);
        }

        private void OnViewBindingContextChanged(object sender, EventArgs e) => BindingContext = _view.BindingContext;

        private void OnEvent(object sender, object eventArgs)
        {
            // Without a converter the raw event arguments are passed;
            // ItemTappedEventArgsConverter, for example, passes only the tapped item.
            var parameter = EventArgsConverter == null ? eventArgs : EventArgsConverter.Convert(eventArgs, typeof(object), null, null);
            if (Command != null && Command.CanExecute(parameter))
                Command.Execute(parameter);
        }

        #endregion
    }
}
