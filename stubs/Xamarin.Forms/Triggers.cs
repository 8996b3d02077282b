// Stand-in for Xamarin.Forms: triggers, behaviors, gesture recognizers and commands.
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public interface IAttachedObject
    {
        void AttachTo(BindableObject bindable);
        void DetachFrom(BindableObject bindable);
    }

    /// <summary>
    /// Attaching skips the type check here. Xamarin.Forms throws InvalidOperationException when the
    /// target is not an instance of the behavior's associated type. This stub fails only at the
    /// cast in Behavior&lt;T&gt;, and Behavior itself accepts any target.
    /// </summary>
    public abstract class Behavior : BindableObject, IAttachedObject
    {
        void IAttachedObject.AttachTo(BindableObject bindable) => OnAttachedTo(bindable);
        void IAttachedObject.DetachFrom(BindableObject bindable) => OnDetachingFrom(bindable);
        protected virtual void OnAttachedTo(BindableObject bindable) { }
        protected virtual void OnDetachingFrom(BindableObject bindable) { }
    }

    public abstract class Behavior<T> : Behavior where T : BindableObject
    {
        protected override void OnAttachedTo(BindableObject bindable) { base.OnAttachedTo(bindable); OnAttachedTo((T)bindable); }
        protected override void OnDetachingFrom(BindableObject bindable) { OnDetachingFrom((T)bindable); base.OnDetachingFrom(bindable); }
        protected virtual void OnAttachedTo(T bindable) { }
        protected virtual void OnDetachingFrom(T bindable) { }
    }

    public abstract class TriggerAction
    {
        internal abstract void Run(object sender);
    }

    public abstract class TriggerAction<T> : TriggerAction where T : BindableObject
    {
        internal override void Run(object sender) => Invoke((T)sender);
        protected abstract void Invoke(T sender);
    }

    public abstract class Condition
    {
        internal Action Changed;
        internal abstract bool IsTrue(BindableObject target);
        internal abstract void Attach(BindableObject target);
    }

    /// <summary>A private bindable that watches a binding for a trigger.</summary>
    sealed class Watcher : BindableObject
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create("Value", typeof(object), typeof(Watcher), null,
            propertyChanged: (b, o, n) => ((Watcher)b).Changed?.Invoke());
        public Action Changed;
    }

    static class TriggerValue
    {
        public static bool Matches(object actual, object expected)
        {
            if (Equals(actual, expected)) return true;
            if (actual == null || expected == null) return false;
            try { return Equals(actual, Internals.TypeConversion.ConvertTo(expected, actual.GetType())); }
            catch { return string.Equals(actual.ToString(), expected.ToString(), StringComparison.OrdinalIgnoreCase); }
        }
    }

    public sealed class BindingCondition : Condition
    {
        public BindingBase Binding { get; set; }
        public object Value { get; set; }
        readonly Dictionary<BindableObject, Watcher> m_watchers = new Dictionary<BindableObject, Watcher>();
        internal override void Attach(BindableObject target)
        {
            if (Binding == null) return;
            var w = new Watcher { Changed = () => Changed?.Invoke() };
            m_watchers[target] = w;
            w.SetBinding(Watcher.ValueProperty, Binding);
            w.BindingContext = target.BindingContext;
            target.BindingContextChanged += (s, e) => w.BindingContext = target.BindingContext;
        }
        internal override bool IsTrue(BindableObject target) => m_watchers.TryGetValue(target, out var w) && TriggerValue.Matches(w.GetValue(Watcher.ValueProperty), Value);
    }

    public sealed class PropertyCondition : Condition
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
        internal override void Attach(BindableObject target)
        {
            target.PropertyChanged += (s, e) => { if (e.PropertyName == Property.PropertyName) Changed?.Invoke(); };
        }
        internal override bool IsTrue(BindableObject target) => TriggerValue.Matches(target.GetValue(Property), Value);
    }

    public abstract class TriggerBase : BindableObject
    {
        public IList<Setter> Setters { get; } = new List<Setter>();
        public IList<TriggerAction> EnterActions { get; } = new List<TriggerAction>();
        public IList<TriggerAction> ExitActions { get; } = new List<TriggerAction>();
        public Type TargetType { get; }
        protected TriggerBase(Type targetType) { TargetType = targetType; }
        readonly Dictionary<BindableObject, Dictionary<BindableProperty, object>> m_saved = new Dictionary<BindableObject, Dictionary<BindableProperty, object>>();

        internal abstract IEnumerable<Condition> GetConditions();

        internal virtual void AttachTo(BindableObject target)
        {
            foreach (var c in GetConditions())
            {
                c.Changed = () => Evaluate(target);
                c.Attach(target);
            }
            Evaluate(target);
        }

        /// <summary>
        /// Empty in this stub, so conditions stay hooked after detaching; Xamarin.Forms tears the
        /// trigger's conditions down when it detaches.
        /// </summary>
        internal virtual void DetachFrom(BindableObject target) { }

        void Evaluate(BindableObject target)
        {
            bool on = true;
            foreach (var c in GetConditions()) on &= c.IsTrue(target);
            bool was = m_saved.ContainsKey(target);
            if (on && !was)
            {
                var saved = new Dictionary<BindableProperty, object>();
                foreach (var s in Setters) saved[s.Property] = target.GetValue(s.Property);
                m_saved[target] = saved;
                foreach (var s in Setters) s.Apply(target);
                foreach (var a in EnterActions) a.Run(target);
            }
            else if (!on && was)
            {
                foreach (var kv in m_saved[target]) target.SetValue(kv.Key, kv.Value);
                m_saved.Remove(target);
                foreach (var a in ExitActions) a.Run(target);
            }
        }
    }

    [ContentProperty("Setters")]
    public sealed class Trigger : TriggerBase
    {
        public Trigger(Type targetType) : base(targetType) { }
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
        PropertyCondition m_condition;
        internal override IEnumerable<Condition> GetConditions()
        {
            if (m_condition == null) m_condition = new PropertyCondition { Property = Property, Value = Value };
            yield return m_condition;
        }
    }

    [ContentProperty("Setters")]
    public sealed class DataTrigger : TriggerBase
    {
        public DataTrigger(Type targetType) : base(targetType) { }
        public BindingBase Binding { get; set; }
        public object Value { get; set; }
        BindingCondition m_condition;
        internal override IEnumerable<Condition> GetConditions()
        {
            if (m_condition == null) m_condition = new BindingCondition { Binding = Binding, Value = Value };
            yield return m_condition;
        }
    }

    [ContentProperty("Setters")]
    public sealed class MultiTrigger : TriggerBase
    {
        public MultiTrigger(Type targetType) : base(targetType) { }
        public IList<Condition> Conditions { get; } = new List<Condition>();
        internal override IEnumerable<Condition> GetConditions() => Conditions;
    }

    [ContentProperty("Actions")]
    public sealed class EventTrigger : TriggerBase
    {
        public EventTrigger() : base(typeof(BindableObject)) { }
        public string Event { get; set; }
        public IList<TriggerAction> Actions { get; } = new List<TriggerAction>();
        internal override IEnumerable<Condition> GetConditions() { yield break; }
        internal override void AttachTo(BindableObject target)
        {
            var ev = target.GetType().GetEvent(Event);
            if (ev == null) return;
            var handler = Delegate.CreateDelegate(ev.EventHandlerType, this, typeof(EventTrigger).GetMethod(nameof(OnEvent), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance));
            ev.AddEventHandler(target, handler);
        }
        void OnEvent(object sender, EventArgs e) { foreach (var a in Actions) a.Run(sender); }
    }

    public interface IGestureRecognizer { }

    public class GestureRecognizer : Element, IGestureRecognizer { }

    public sealed class TapGestureRecognizer : GestureRecognizer
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TapGestureRecognizer), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TapGestureRecognizer), null);
        public static readonly BindableProperty NumberOfTapsRequiredProperty = BindableProperty.Create(nameof(NumberOfTapsRequired), typeof(int), typeof(TapGestureRecognizer), 1);
        public ICommand Command { get { return (ICommand)GetValue(CommandProperty); } set { SetValue(CommandProperty, value); } }
        public object CommandParameter { get { return GetValue(CommandParameterProperty); } set { SetValue(CommandParameterProperty, value); } }
        public int NumberOfTapsRequired { get { return (int)GetValue(NumberOfTapsRequiredProperty); } set { SetValue(NumberOfTapsRequiredProperty, value); } }
        public event EventHandler Tapped;

        public TapGestureRecognizer() { }
        public TapGestureRecognizer(Action<View> tappedCallback) { Tapped += (s, e) => tappedCallback(s as View); }

        /// <summary>What the phone calls when the user taps the view this recognizer is on.</summary>
        public void SendTapped(View sender)
        {
            var cmd = Command;
            if (cmd != null && cmd.CanExecute(CommandParameter)) cmd.Execute(CommandParameter);
            Tapped?.Invoke(sender, new TappedEventArgs(CommandParameter));
        }
    }

    public class TappedEventArgs : EventArgs
    {
        public TappedEventArgs(object parameter) { Parameter = parameter; }
        public object Parameter { get; }
    }

    public sealed class ClickGestureRecognizer : GestureRecognizer
    {
        public ICommand Command { get; set; }
        public object CommandParameter { get; set; }
        public int NumberOfClicksRequired { get; set; } = 1;
        public event EventHandler Clicked;
        /// <summary>
        /// Runs Command without asking CanExecute and raises Clicked with EventArgs.Empty;
        /// Xamarin.Forms checks CanExecute first and passes ClickedEventArgs that carry the buttons
        /// and the parameter.
        /// </summary>
        public void SendClicked(View sender) { Command?.Execute(CommandParameter); Clicked?.Invoke(sender, EventArgs.Empty); }
    }

    public sealed class SwipeGestureRecognizer : GestureRecognizer
    {
        public SwipeDirection Direction { get; set; }
        public ICommand Command { get; set; }
        public object CommandParameter { get; set; }
        public uint Threshold { get; set; }
        public event EventHandler<SwipedEventArgs> Swiped;
        /// <summary>
        /// Runs Command without asking CanExecute; Xamarin.Forms runs it only when CanExecute
        /// returns true, as SendTapped does here.
        /// </summary>
        public void SendSwiped(View sender, SwipeDirection direction) { Command?.Execute(CommandParameter); Swiped?.Invoke(sender, new SwipedEventArgs(CommandParameter, direction)); }
    }

    public class SwipedEventArgs : EventArgs
    {
        public SwipedEventArgs(object parameter, SwipeDirection direction) { Parameter = parameter; Direction = direction; }
        public object Parameter { get; }
        public SwipeDirection Direction { get; }
    }

    public sealed class PanGestureRecognizer : GestureRecognizer
    {
        public int TouchPoints { get; set; } = 1;
        public event EventHandler<PanUpdatedEventArgs> PanUpdated;
        /// <summary>
        /// GestureId is fixed at 0 in this stub, whatever gesture sends the update; Xamarin.Forms
        /// passes the gesture's own id.
        /// </summary>
        public void SendPan(View sender, GestureStatus status, double x, double y) => PanUpdated?.Invoke(sender, new PanUpdatedEventArgs(status, 0, x, y));
    }

    public class PanUpdatedEventArgs : EventArgs
    {
        public PanUpdatedEventArgs(GestureStatus type, int id, double x, double y) { StatusType = type; GestureId = id; TotalX = x; TotalY = y; }
        public GestureStatus StatusType { get; }
        public int GestureId { get; }
        public double TotalX { get; }
        public double TotalY { get; }
    }

    public sealed class PinchGestureRecognizer : GestureRecognizer
    {
        public event EventHandler<PinchGestureUpdatedEventArgs> PinchUpdated;
        /// <summary>
        /// ScaleOrigin is fixed at the centre (0.5, 0.5) in this stub; Xamarin.Forms reports where
        /// the pinch takes place.
        /// </summary>
        public void SendPinch(View sender, GestureStatus status, double scale) => PinchUpdated?.Invoke(sender, new PinchGestureUpdatedEventArgs(status, scale, new Point(0.5, 0.5)));
    }

    public class PinchGestureUpdatedEventArgs : EventArgs
    {
        public PinchGestureUpdatedEventArgs(GestureStatus status, double scale, Point origin) { Status = status; Scale = scale; ScaleOrigin = origin; }
        public GestureStatus Status { get; }
        public double Scale { get; }
        public Point ScaleOrigin { get; }
    }

    public class Command : ICommand
    {
        readonly Action<object> m_execute;
        readonly Func<object, bool> m_canExecute;
        public event EventHandler CanExecuteChanged;
        /// <summary>
        /// A null execute is accepted here and fails only when Execute runs; Xamarin.Forms throws
        /// ArgumentNullException from the constructor.
        /// </summary>
        public Command(Action<object> execute) { m_execute = execute; }
        public Command(Action execute) : this(o => execute()) { }
        public Command(Action<object> execute, Func<object, bool> canExecute) : this(execute) { m_canExecute = canExecute; }
        public Command(Action execute, Func<bool> canExecute) : this(o => execute(), o => canExecute()) { }
        public bool CanExecute(object parameter) => m_canExecute == null || m_canExecute(parameter);
        public void Execute(object parameter) => m_execute(parameter);
        public void ChangeCanExecute() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public sealed class Command<T> : Command
    {
        public Command(Action<T> execute) : base(o => execute(Cast(o))) { }
        public Command(Action<T> execute, Func<T, bool> canExecute) : base(o => execute(Cast(o)), o => canExecute(Cast(o))) { }
        /// <summary>
        /// Converts a parameter of another type through TypeConversion. Xamarin.Forms does no
        /// conversion: for a parameter that is not a T, its Command&lt;T&gt; skips the call and
        /// CanExecute returns false.
        /// </summary>
        static T Cast(object o) => o is T t ? t : (T)Internals.TypeConversion.ConvertTo(o, typeof(T));
    }
}

namespace Xamarin.Forms.Internals
{
    public static class FocusTracker
    {
        public static VisualElement Focused;
    }
}

namespace Xamarin.Forms.Shapes
{
    /// <summary>A drawn shape; the phone draws no pixels, so only its place in the layout counts.</summary>
    public abstract class Shape : View { }
    public class Rectangle : Shape { }

    public class Geometry : BindableObject { }
    public class RectangleGeometry : Geometry { public Rectangle Rect { get; set; } }
    public class EllipseGeometry : Geometry { public Point Center { get; set; } public double RadiusX { get; set; } public double RadiusY { get; set; } }
}
