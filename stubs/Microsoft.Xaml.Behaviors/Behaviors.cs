// Stands in for Microsoft.Xaml.Behaviors.dll (the WPF behaviors library): behaviors, triggers and actions
// attached to an element through Interaction.GetBehaviors / Interaction.GetTriggers. Only what the product calls.
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media.Animation;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "Microsoft.Xaml.Behaviors")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "Microsoft.Xaml.Behaviors.Core")]
[assembly: XmlnsPrefix("http://schemas.microsoft.com/xaml/behaviors", "b")]

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>An object that can be attached to one element at a time.</summary>
    public interface IAttachedObject
    {
        DependencyObject AssociatedObject { get; }
        void Attach(DependencyObject dependencyObject);
        void Detach();
    }

    /// <summary>Base of all behaviors: code that runs when it is attached to and detached from an element.</summary>
    public abstract class Behavior : Animatable, IAttachedObject
    {
        private readonly Type mAssociatedType;
        private DependencyObject mAssociatedObject;

        internal Behavior(Type associatedType)
        {
            mAssociatedType = associatedType;
        }

        protected Type AssociatedType => mAssociatedType;

        protected DependencyObject AssociatedObject => mAssociatedObject;

        DependencyObject IAttachedObject.AssociatedObject => AssociatedObject;

        protected virtual void OnAttached() { }

        protected virtual void OnDetaching() { }

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());

        public void Attach(DependencyObject dependencyObject)
        {
            if (ReferenceEquals(dependencyObject, mAssociatedObject))
            {
                return;
            }
            if (mAssociatedObject != null)
            {
                throw new InvalidOperationException("A behavior can be attached to one element only.");
            }
            if (dependencyObject != null && !mAssociatedType.IsInstanceOfType(dependencyObject))
            {
                throw new InvalidOperationException($"{GetType().Name} can only be attached to a {mAssociatedType.Name}.");
            }
            WritePreamble();
            mAssociatedObject = dependencyObject;
            WritePostscript();
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            WritePreamble();
            mAssociatedObject = null;
            WritePostscript();
        }
    }

    /// <summary>A behavior for elements of type <typeparamref name="T"/>.</summary>
    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected Behavior() : base(typeof(T)) { }

        protected new T AssociatedObject => (T)base.AssociatedObject;
    }

    /// <summary>Base of the collections that attach every item they hold to their owner.</summary>
    public abstract class AttachableCollection<T> : FreezableCollection<T>, IAttachedObject where T : DependencyObject, IAttachedObject
    {
        private DependencyObject mAssociatedObject;

        protected DependencyObject AssociatedObject => mAssociatedObject;

        DependencyObject IAttachedObject.AssociatedObject => AssociatedObject;

        internal AttachableCollection()
        {
            ((System.Collections.Specialized.INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
        }

        private void OnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (T item in e.OldItems)
                {
                    if (mAssociatedObject != null) item.Detach();
                }
            }
            if (e.NewItems != null)
            {
                foreach (T item in e.NewItems)
                {
                    if (mAssociatedObject != null) item.Attach(mAssociatedObject);
                }
            }
        }

        public void Attach(DependencyObject dependencyObject)
        {
            if (ReferenceEquals(dependencyObject, mAssociatedObject))
            {
                return;
            }
            if (mAssociatedObject != null)
            {
                throw new InvalidOperationException("The collection is already attached.");
            }
            mAssociatedObject = dependencyObject;
            foreach (T item in this)
            {
                item.Attach(dependencyObject);
            }
        }

        public void Detach()
        {
            foreach (T item in this)
            {
                item.Detach();
            }
            mAssociatedObject = null;
        }
    }

    public sealed class BehaviorCollection : AttachableCollection<Behavior>
    {
        protected override Freezable CreateInstanceCore() => new BehaviorCollection();
    }

    public sealed class TriggerCollection : AttachableCollection<TriggerBase>
    {
        protected override Freezable CreateInstanceCore() => new TriggerCollection();
    }

    public class TriggerActionCollection : AttachableCollection<TriggerAction>
    {
        protected override Freezable CreateInstanceCore() => new TriggerActionCollection();
    }

    /// <summary>Something that runs when a trigger fires.</summary>
    public abstract class TriggerAction : Animatable, IAttachedObject
    {
        private readonly Type mAssociatedType;
        private DependencyObject mAssociatedObject;

        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.Register("IsEnabled", typeof(bool), typeof(TriggerAction), new FrameworkPropertyMetadata(true));

        internal TriggerAction(Type associatedType)
        {
            mAssociatedType = associatedType;
        }

        public bool IsEnabled
        {
            get => (bool)GetValue(IsEnabledProperty);
            set => SetValue(IsEnabledProperty, value);
        }

        protected DependencyObject AssociatedObject => mAssociatedObject;

        DependencyObject IAttachedObject.AssociatedObject => AssociatedObject;

        protected virtual Type AssociatedObjectTypeConstraint => mAssociatedType;

        protected abstract void Invoke(object parameter);

        internal void CallInvoke(object parameter)
        {
            if (IsEnabled)
            {
                Invoke(parameter);
            }
        }

        protected virtual void OnAttached() { }

        protected virtual void OnDetaching() { }

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());

        public void Attach(DependencyObject dependencyObject)
        {
            if (ReferenceEquals(dependencyObject, mAssociatedObject))
            {
                return;
            }
            if (mAssociatedObject != null)
            {
                throw new InvalidOperationException("An action can be attached to one element only.");
            }
            if (dependencyObject != null && !AssociatedObjectTypeConstraint.IsInstanceOfType(dependencyObject))
            {
                throw new InvalidOperationException($"{GetType().Name} can only be attached to a {AssociatedObjectTypeConstraint.Name}.");
            }
            mAssociatedObject = dependencyObject;
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            mAssociatedObject = null;
        }
    }

    public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject
    {
        protected TriggerAction() : base(typeof(T)) { }

        protected new T AssociatedObject => (T)base.AssociatedObject;
    }

    /// <summary>Runs its actions when something happens to the element it is attached to.</summary>
    [System.Windows.Markup.ContentProperty("Actions")]
    public abstract class TriggerBase : Animatable, IAttachedObject
    {
        private static readonly DependencyPropertyKey ActionsPropertyKey =
            DependencyProperty.RegisterReadOnly("Actions", typeof(TriggerActionCollection), typeof(TriggerBase), new FrameworkPropertyMetadata());

        public static readonly DependencyProperty ActionsProperty = ActionsPropertyKey.DependencyProperty;

        private readonly Type mAssociatedType;
        private DependencyObject mAssociatedObject;

        internal TriggerBase(Type associatedType)
        {
            mAssociatedType = associatedType;
            SetValue(ActionsPropertyKey, new TriggerActionCollection());
        }

        public TriggerActionCollection Actions => (TriggerActionCollection)GetValue(ActionsProperty);

        protected DependencyObject AssociatedObject => mAssociatedObject;

        DependencyObject IAttachedObject.AssociatedObject => AssociatedObject;

        protected void InvokeActions(object parameter)
        {
            foreach (TriggerAction action in Actions)
            {
                action.CallInvoke(parameter);
            }
        }

        protected virtual void OnAttached() { }

        protected virtual void OnDetaching() { }

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());

        public void Attach(DependencyObject dependencyObject)
        {
            if (ReferenceEquals(dependencyObject, mAssociatedObject))
            {
                return;
            }
            if (mAssociatedObject != null)
            {
                throw new InvalidOperationException("A trigger can be attached to one element only.");
            }
            if (dependencyObject != null && !mAssociatedType.IsInstanceOfType(dependencyObject))
            {
                throw new InvalidOperationException($"{GetType().Name} can only be attached to a {mAssociatedType.Name}.");
            }
            mAssociatedObject = dependencyObject;
            Actions.Attach(dependencyObject);
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            mAssociatedObject = null;
            Actions.Detach();
        }
    }

    public abstract class TriggerBase<T> : TriggerBase where T : DependencyObject
    {
        protected TriggerBase() : base(typeof(T)) { }

        protected new T AssociatedObject => (T)base.AssociatedObject;
    }

    /// <summary>Fires when the source object (by default the element the trigger is attached to) raises an event.</summary>
    public abstract class EventTriggerBase : TriggerBase
    {
        private object mSource;
        private Delegate mHandler;
        private EventInfo mEvent;

        internal EventTriggerBase(Type sourceTypeConstraint) : base(typeof(DependencyObject)) { }

        protected abstract string GetEventName(object source);

        protected virtual void OnEvent(EventArgs eventArgs) => InvokeActions(eventArgs);

        protected override void OnAttached()
        {
            base.OnAttached();
            RegisterEvent(AssociatedObject);
        }

        protected override void OnDetaching()
        {
            UnregisterEvent();
            base.OnDetaching();
        }

        private void RegisterEvent(object source)
        {
            var eventName = GetEventName(source);
            if (source == null || string.IsNullOrEmpty(eventName))
            {
                return;
            }
            var eventInfo = source.GetType().GetEvent(eventName);
            if (eventInfo == null)
            {
                throw new ArgumentException($"The event '{eventName}' is not found on type '{source.GetType().Name}'.");
            }
            var invoke = eventInfo.EventHandlerType.GetMethod("Invoke");
            var parameters = invoke.GetParameters();
            if (parameters.Length != 2 || !typeof(EventArgs).IsAssignableFrom(parameters[1].ParameterType))
            {
                throw new ArgumentException($"The event '{eventName}' does not have the (sender, EventArgs) form.");
            }
            var method = typeof(EventTriggerBase).GetMethod(nameof(OnEventImpl), BindingFlags.NonPublic | BindingFlags.Instance);
            mHandler = Delegate.CreateDelegate(eventInfo.EventHandlerType, this, method);
            eventInfo.AddEventHandler(source, mHandler);
            mSource = source;
            mEvent = eventInfo;
        }

        private void UnregisterEvent()
        {
            if (mEvent != null && mSource != null)
            {
                mEvent.RemoveEventHandler(mSource, mHandler);
            }
            mSource = null;
            mEvent = null;
            mHandler = null;
        }

        private void OnEventImpl(object sender, EventArgs eventArgs) => OnEvent(eventArgs);
    }

    /// <summary>Fires when the element raises the event named by <see cref="EventName"/>.</summary>
    public class EventTrigger : EventTriggerBase
    {
        public static readonly DependencyProperty EventNameProperty =
            DependencyProperty.Register("EventName", typeof(string), typeof(EventTrigger), new FrameworkPropertyMetadata("Loaded"));

        public EventTrigger() : base(typeof(object)) { }

        public EventTrigger(string eventName) : this()
        {
            EventName = eventName;
        }

        public string EventName
        {
            get => (string)GetValue(EventNameProperty);
            set => SetValue(EventNameProperty, value);
        }

        protected override string GetEventName(object source) => EventName;
    }

    /// <summary>The attached collections of behaviors and triggers of an element.</summary>
    public static class Interaction
    {
        private static readonly DependencyProperty TriggersProperty =
            DependencyProperty.RegisterAttached("ShadowTriggers", typeof(TriggerCollection), typeof(Interaction), new FrameworkPropertyMetadata(OnTriggersChanged));

        private static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction), new FrameworkPropertyMetadata(OnBehaviorsChanged));

        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            var triggers = (TriggerCollection)obj.GetValue(TriggersProperty);
            if (triggers == null)
            {
                triggers = new TriggerCollection();
                obj.SetValue(TriggersProperty, triggers);
            }
            return triggers;
        }

        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection();
                obj.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }

        private static void OnTriggersChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (args.OldValue as IAttachedObject)?.Detach();
            (args.NewValue as IAttachedObject)?.Attach(obj);
        }

        private static void OnBehaviorsChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (args.OldValue as IAttachedObject)?.Detach();
            (args.NewValue as IAttachedObject)?.Attach(obj);
        }
    }

    /// <summary>Runs <see cref="Command"/> when invoked, with <see cref="CommandParameter"/>, or with the event's
    /// arguments where <see cref="PassEventArgsToCommand"/> is set (the studio's window passes its Closing event's),
    /// or with the property of them <see cref="EventArgsParameterPath"/> names.</summary>
    public sealed class InvokeCommandAction : TriggerAction<DependencyObject>
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(System.Windows.Input.ICommand), typeof(InvokeCommandAction), null);

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof(object), typeof(InvokeCommandAction), null);

        public System.Windows.Input.ICommand Command
        {
            get => (System.Windows.Input.ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public bool PassEventArgsToCommand { get; set; }

        /// <summary>The path of the event arguments' property passed instead of the arguments (a key event's
        /// <c>Key</c>: the studio's autopilot window passes the key pressed).</summary>
        public string EventArgsParameterPath { get; set; }

        protected override void Invoke(object parameter)
        {
            if (!string.IsNullOrEmpty(EventArgsParameterPath))
            {
                foreach (var name in EventArgsParameterPath.Split('.'))
                {
                    parameter = parameter?.GetType().GetProperty(name)?.GetValue(parameter);
                }
            }

            var argument = CommandParameter ?? (PassEventArgsToCommand || !string.IsNullOrEmpty(EventArgsParameterPath) ? parameter : null);
            if (AssociatedObject != null && Command != null && Command.CanExecute(argument))
            {
                Command.Execute(argument);
            }
        }
    }
}

namespace Microsoft.Xaml.Behaviors.Core
{
    using System.ComponentModel;
    using System.Windows.Input;

    /// <summary>A command that runs a delegate.</summary>
    public sealed class ActionCommand : ICommand
    {
        private readonly Action mAction;
        private readonly Action<object> mObjectAction;

        public ActionCommand(Action action)
        {
            mAction = action;
        }

        public ActionCommand(Action<object> objectAction)
        {
            mObjectAction = objectAction;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter)
        {
            if (mObjectAction != null)
            {
                mObjectAction(parameter);
            }
            else
            {
                mAction?.Invoke();
            }
        }
    }

    /// <summary>Sets a property of the target object to <see cref="Value"/> when invoked.</summary>
    public class ChangePropertyAction : TriggerAction<DependencyObject>
    {
        public static readonly DependencyProperty PropertyNameProperty =
            DependencyProperty.Register("PropertyName", typeof(string), typeof(ChangePropertyAction), null);

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(object), typeof(ChangePropertyAction), null);

        public static readonly DependencyProperty TargetObjectProperty =
            DependencyProperty.Register("TargetObject", typeof(object), typeof(ChangePropertyAction), null);

        public string PropertyName
        {
            get => (string)GetValue(PropertyNameProperty);
            set => SetValue(PropertyNameProperty, value);
        }

        public object Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public object TargetObject
        {
            get => GetValue(TargetObjectProperty);
            set => SetValue(TargetObjectProperty, value);
        }

        protected override void Invoke(object parameter)
        {
            var target = TargetObject ?? AssociatedObject;
            if (target == null || string.IsNullOrEmpty(PropertyName))
            {
                return;
            }
            var property = target.GetType().GetProperty(PropertyName);
            if (property == null || !property.CanWrite)
            {
                throw new ArgumentException($"Cannot find a writable property named '{PropertyName}' on type '{target.GetType().Name}'.");
            }
            object value = Value;
            if (value != null && !property.PropertyType.IsInstanceOfType(value))
            {
                var converter = TypeDescriptor.GetConverter(property.PropertyType);
                value = converter.CanConvertFrom(value.GetType())
                    ? converter.ConvertFrom(null, System.Globalization.CultureInfo.InvariantCulture, value)
                    : Convert.ChangeType(value, property.PropertyType, System.Globalization.CultureInfo.InvariantCulture);
            }
            property.SetValue(target, value, null);
        }
    }
}
