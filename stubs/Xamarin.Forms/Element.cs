// Stand-in for Xamarin.Forms: the element tree (Element, VisualElement, View), resources, styles and triggers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public interface INameScope
    {
        object FindByName(string name);
        void RegisterName(string name, object scopedElement);
    }

    public class NameScope : INameScope
    {
        readonly Dictionary<string, object> m_names = new Dictionary<string, object>();
        public object FindByName(string name) => m_names.TryGetValue(name, out var o) ? o : null;
        public void RegisterName(string name, object scopedElement) => m_names[name] = scopedElement;
        public static void SetNameScope(BindableObject bindable, INameScope value) { if (bindable is Element e) e.NameScope = value; }
    }

    public abstract partial class Element : BindableObject
    {
        Element m_parent;
        readonly List<Element> m_logical = new List<Element>();
        internal INameScope NameScope;
        ResourceDictionary m_resources;

        public string StyleId { get; set; }
        public static readonly BindableProperty ClassIdProperty = BindableProperty.Create(nameof(ClassId), typeof(string), typeof(Element), null);
        public string ClassId { get { return (string)GetValue(ClassIdProperty); } set { SetValue(ClassIdProperty, value); } }
        public string AutomationId { get; set; }
        public Guid Id { get; } = Guid.NewGuid();
        public IList<Effect> Effects { get; } = new List<Effect>();

        public Element Parent
        {
            get { return m_parent; }
            set
            {
                if (m_parent == value) return;
                m_parent = value;
                if (value != null && !HasOwnBindingContext) SetInheritedBindingContext(value.BindingContext);
                OnParentSet();
                OnPropertyChanged(nameof(Parent));
            }
        }

        public Element RealParent => m_parent;
        public IReadOnlyList<Element> LogicalChildren => m_logical;
        public event EventHandler<ElementEventArgs> ChildAdded;
        public event EventHandler<ElementEventArgs> ChildRemoved;

        protected virtual void OnParentSet() { }
        protected virtual void OnChildAdded(Element child) { ChildAdded?.Invoke(this, new ElementEventArgs(child)); }
        protected virtual void OnChildRemoved(Element child, int oldLogicalIndex) { ChildRemoved?.Invoke(this, new ElementEventArgs(child)); }

        internal void AddLogical(Element child)
        {
            if (child == null || m_logical.Contains(child)) return;
            m_logical.Add(child);
            child.Parent = this;
            OnChildAdded(child);
        }

        internal void InsertLogical(int index, Element child)
        {
            if (child == null || m_logical.Contains(child)) return;
            m_logical.Insert(Math.Min(index, m_logical.Count), child);
            child.Parent = this;
            OnChildAdded(child);
        }

        internal void RemoveLogical(Element child)
        {
            int i = m_logical.IndexOf(child);
            if (i < 0) return;
            m_logical.RemoveAt(i);
            if (child.Parent == this) child.Parent = null;
            OnChildRemoved(child, i);
        }

        internal void ClearLogical()
        {
            foreach (var c in m_logical.ToArray()) RemoveLogical(c);
        }

        protected override void OnBindingContextChanged()
        {
            foreach (var c in m_logical.ToArray()) SetInheritedBindingContext(c, BindingContext);
            base.OnBindingContextChanged();
        }

        public ResourceDictionary Resources
        {
            get { return m_resources ?? (m_resources = new ResourceDictionary()); }
            set { m_resources = value; }
        }

        internal bool TryFindResource(string key, out object value)
        {
            for (Element e = this; e != null; e = e.Parent)
                if (e.m_resources != null && e.m_resources.TryGetValue(key, out value)) return true;
            var app = Application.Current;
            if (app != null && app.Resources.TryGetValue(key, out value)) return true;
            value = null;
            return false;
        }

        internal bool TryFindLocalResource(string key, out object value)
        {
            value = null;
            return m_resources != null && m_resources.TryGetValue(key, out value);
        }

        public object FindByName(string name)
        {
            for (Element e = this; e != null; e = e.Parent)
                if (e.NameScope != null) return e.NameScope.FindByName(name);
            return null;
        }

        public IEnumerable<Element> Descendants()
        {
            foreach (var c in m_logical)
            {
                yield return c;
                foreach (var d in c.Descendants()) yield return d;
            }
        }
    }

    public class ElementEventArgs : EventArgs
    {
        public ElementEventArgs(Element element) { Element = element; }
        public Element Element { get; }
    }

    public class Effect
    {
        /// <summary>
        /// This stub ignores the name and always returns a new plain Effect, while Xamarin.Forms
        /// looks the name up among the registered effects.
        /// </summary>
        public static Effect Resolve(string name) => new Effect();
    }

    public class RoutingEffect : Effect
    {
        protected RoutingEffect(string effectId) { }
    }

    public abstract class NavigableElement : Element
    {
        public static readonly BindableProperty StyleProperty = BindableProperty.Create(nameof(Style), typeof(Style), typeof(NavigableElement), null,
            propertyChanged: (b, o, n) => { (o as Style)?.Unapply(b); (n as Style)?.Apply(b); });
        public Style Style { get { return (Style)GetValue(StyleProperty); } set { SetValue(StyleProperty, value); } }
        public IList<string> StyleClass { get; set; } = new List<string>();

        public INavigation Navigation
        {
            get
            {
                for (Element e = this; e != null; e = e.Parent)
                    if (e is NavigationPage np) return np.NavigationProxy;
                return Application.NavigationFor(this);
            }
        }
    }

    public class FocusEventArgs : EventArgs
    {
        public FocusEventArgs(VisualElement v, bool isFocused) { VisualElement = v; IsFocused = isFocused; }
        public VisualElement VisualElement { get; }
        public bool IsFocused { get; }
    }

    public class VisualElement : NavigableElement
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), Color.Default);
        public static readonly BindableProperty BackgroundProperty = BindableProperty.Create(nameof(Background), typeof(object), typeof(VisualElement), null);
        public static readonly BindableProperty OpacityProperty = BindableProperty.Create(nameof(Opacity), typeof(double), typeof(VisualElement), 1.0);
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1.0);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1.0);
        public static readonly BindableProperty MinimumWidthRequestProperty = BindableProperty.Create(nameof(MinimumWidthRequest), typeof(double), typeof(VisualElement), -1.0);
        public static readonly BindableProperty MinimumHeightRequestProperty = BindableProperty.Create(nameof(MinimumHeightRequest), typeof(double), typeof(VisualElement), -1.0);
        public static readonly BindableProperty ScaleProperty = BindableProperty.Create(nameof(Scale), typeof(double), typeof(VisualElement), 1.0);
        public static readonly BindableProperty RotationProperty = BindableProperty.Create(nameof(Rotation), typeof(double), typeof(VisualElement), 0.0);
        public static readonly BindableProperty TranslationXProperty = BindableProperty.Create(nameof(TranslationX), typeof(double), typeof(VisualElement), 0.0);
        public static readonly BindableProperty TranslationYProperty = BindableProperty.Create(nameof(TranslationY), typeof(double), typeof(VisualElement), 0.0);
        public static readonly BindableProperty InputTransparentProperty = BindableProperty.Create(nameof(InputTransparent), typeof(bool), typeof(VisualElement), false);
        public static readonly BindableProperty IsFocusedProperty = BindableProperty.Create(nameof(IsFocused), typeof(bool), typeof(VisualElement), false);
        public static readonly BindableProperty FlowDirectionProperty = BindableProperty.Create(nameof(FlowDirection), typeof(FlowDirection), typeof(VisualElement), FlowDirection.MatchParent);
        public static readonly BindableProperty WidthProperty = BindableProperty.Create(nameof(Width), typeof(double), typeof(VisualElement), -1.0);
        public static readonly BindableProperty HeightProperty = BindableProperty.Create(nameof(Height), typeof(double), typeof(VisualElement), -1.0);

        public bool IsVisible { get { return (bool)GetValue(IsVisibleProperty); } set { SetValue(IsVisibleProperty, value); } }
        public bool IsEnabled { get { return (bool)GetValue(IsEnabledProperty); } set { SetValue(IsEnabledProperty, value); } }
        public Color BackgroundColor { get { return (Color)GetValue(BackgroundColorProperty); } set { SetValue(BackgroundColorProperty, value); } }
        public object Background { get { return GetValue(BackgroundProperty); } set { SetValue(BackgroundProperty, value); } }
        public double Opacity { get { return (double)GetValue(OpacityProperty); } set { SetValue(OpacityProperty, value); } }
        public double WidthRequest { get { return (double)GetValue(WidthRequestProperty); } set { SetValue(WidthRequestProperty, value); } }
        public double HeightRequest { get { return (double)GetValue(HeightRequestProperty); } set { SetValue(HeightRequestProperty, value); } }
        public double MinimumWidthRequest { get { return (double)GetValue(MinimumWidthRequestProperty); } set { SetValue(MinimumWidthRequestProperty, value); } }
        public double MinimumHeightRequest { get { return (double)GetValue(MinimumHeightRequestProperty); } set { SetValue(MinimumHeightRequestProperty, value); } }
        public double Scale { get { return (double)GetValue(ScaleProperty); } set { SetValue(ScaleProperty, value); } }
        public double ScaleX { get; set; } = 1;
        public double ScaleY { get; set; } = 1;
        public double Rotation { get { return (double)GetValue(RotationProperty); } set { SetValue(RotationProperty, value); } }
        public double TranslationX { get { return (double)GetValue(TranslationXProperty); } set { SetValue(TranslationXProperty, value); } }
        public double TranslationY { get { return (double)GetValue(TranslationYProperty); } set { SetValue(TranslationYProperty, value); } }
        public bool InputTransparent { get { return (bool)GetValue(InputTransparentProperty); } set { SetValue(InputTransparentProperty, value); } }
        public bool IsFocused => (bool)GetValue(IsFocusedProperty);
        public FlowDirection FlowDirection { get { return (FlowDirection)GetValue(FlowDirectionProperty); } set { SetValue(FlowDirectionProperty, value); } }
        public double Width => (double)GetValue(WidthProperty);
        public double Height => (double)GetValue(HeightProperty);
        /// <summary>
        /// X and Y are fixed at 0 here, and Bounds always starts at 0,0. In Xamarin.Forms these
        /// report the position the element was laid out at.
        /// </summary>
        public double X => 0;
        public double Y => 0;
        public Rectangle Bounds => new Rectangle(0, 0, Width, Height);
        public IList<TriggerBase> Triggers { get; }
        public IList<Behavior> Behaviors { get; }
        public Xamarin.Forms.Shapes.Geometry Clip { get; set; }

        public event EventHandler<FocusEventArgs> Focused;
        public event EventHandler<FocusEventArgs> Unfocused;
        public event EventHandler SizeChanged;
        public event EventHandler MeasureInvalidated;

        public VisualElement()
        {
            Triggers = new AttachingList<TriggerBase>(t => t.AttachTo(this), t => t.DetachFrom(this));
            Behaviors = new AttachingList<Behavior>(b => ((IAttachedObject)b).AttachTo(this), b => ((IAttachedObject)b).DetachFrom(this));
        }

        public bool Focus()
        {
            if (Internals.FocusTracker.Focused != null && Internals.FocusTracker.Focused != this) Internals.FocusTracker.Focused.Unfocus();
            Internals.FocusTracker.Focused = this;
            SetValue(IsFocusedProperty, true);
            Focused?.Invoke(this, new FocusEventArgs(this, true));
            return true;
        }

        public void Unfocus()
        {
            if (!IsFocused) return;
            SetValue(IsFocusedProperty, false);
            if (Internals.FocusTracker.Focused == this) Internals.FocusTracker.Focused = null;
            Unfocused?.Invoke(this, new FocusEventArgs(this, false));
        }

        /// <summary>Gives the element its size on the phone's screen.</summary>
        public void Layout(Rectangle bounds)
        {
            // Only the width and height of the bounds are kept, and the position is dropped.
            // Xamarin.Forms also records X and Y from the rectangle.
            SetValue(WidthProperty, bounds.Width);
            SetValue(HeightProperty, bounds.Height);
            OnSizeAllocated(bounds.Width, bounds.Height);
            SizeChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnSizeAllocated(double width, double height) { }
        protected virtual void InvalidateMeasure() { MeasureInvalidated?.Invoke(this, EventArgs.Empty); }
        /// <summary>
        /// ForceLayout has an empty body here and does nothing, unlike Xamarin.Forms, which runs a
        /// new layout pass.
        /// </summary>
        public void ForceLayout() { }
        /// <summary>
        /// Measure does no measuring in this stub. It returns WidthRequest and HeightRequest, which
        /// are -1 by default, so an element that sets neither reports -1 by -1. Xamarin.Forms
        /// measures the element's content under the given constraints.
        /// </summary>
        public virtual SizeRequest Measure(double widthConstraint, double heightConstraint, MeasureFlags flags = MeasureFlags.None)
            => new SizeRequest(new Size(WidthRequest, HeightRequest));

        /// <summary>
        /// These animation methods set the final value at once and return a completed task holding
        /// true. They ignore length and easing. In Xamarin.Forms they animate over length
        /// milliseconds, and the result tells whether the animation was cancelled, so a true here
        /// reads as cancelled there.
        /// </summary>
        public Task<bool> FadeTo(double opacity, uint length = 250, Easing easing = null) { Opacity = opacity; return Task.FromResult(true); }
        public Task<bool> TranslateTo(double x, double y, uint length = 250, Easing easing = null) { TranslationX = x; TranslationY = y; return Task.FromResult(true); }
        public Task<bool> ScaleTo(double scale, uint length = 250, Easing easing = null) { Scale = scale; return Task.FromResult(true); }
        public Task<bool> RotateTo(double rotation, uint length = 250, Easing easing = null) { Rotation = rotation; return Task.FromResult(true); }
        public Task<bool> LayoutTo(Rectangle bounds, uint length = 250, Easing easing = null) { Layout(bounds); return Task.FromResult(true); }
    }

    public enum MeasureFlags { None, IncludeMargins }
    public struct SizeRequest
    {
        public SizeRequest(Size request) { Request = request; Minimum = request; }
        public Size Request { get; set; }
        public Size Minimum { get; set; }
    }

    public class Easing
    {
        /// <summary>
        /// These Easing instances carry no curve and all behave alike. In Xamarin.Forms each one
        /// wraps its own easing function.
        /// </summary>
        public static readonly Easing Linear = new Easing(), SinIn = new Easing(), SinOut = new Easing(), SinInOut = new Easing(),
            CubicIn = new Easing(), CubicOut = new Easing(), CubicInOut = new Easing(), BounceIn = new Easing(), BounceOut = new Easing(),
            SpringIn = new Easing(), SpringOut = new Easing();
    }

    public class View : VisualElement
    {
        public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View), default(Thickness));
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);

        public Thickness Margin { get { return (Thickness)GetValue(MarginProperty); } set { SetValue(MarginProperty, value); } }
        public LayoutOptions HorizontalOptions { get { return (LayoutOptions)GetValue(HorizontalOptionsProperty); } set { SetValue(HorizontalOptionsProperty, value); } }
        public LayoutOptions VerticalOptions { get { return (LayoutOptions)GetValue(VerticalOptionsProperty); } set { SetValue(VerticalOptionsProperty, value); } }
        public IList<IGestureRecognizer> GestureRecognizers { get; }

        public View()
        {
            GestureRecognizers = new AttachingList<IGestureRecognizer>(g => { if (g is Element e) AddLogicalGesture(e); }, g => { });
        }

        void AddLogicalGesture(Element e)
        {
            e.Parent = this;
            if (!e.HasOwnBindingContext) SetInheritedBindingContext(e, BindingContext);
            BindingContextChanged += (s, a) => SetInheritedBindingContext(e, BindingContext);
        }
    }

    /// <summary>A list that runs an action when an item comes in or goes out.</summary>
    public class AttachingList<T> : ObservableCollection<T>
    {
        readonly Action<T> m_attach;
        readonly Action<T> m_detach;
        public AttachingList(Action<T> attach, Action<T> detach) { m_attach = attach; m_detach = detach; }
        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); m_attach(item); }
        protected override void RemoveItem(int index) { var i = this[index]; base.RemoveItem(index); m_detach(i); }
        protected override void SetItem(int index, T item) { var i = this[index]; base.SetItem(index, item); m_detach(i); m_attach(item); }
        protected override void ClearItems() { var all = new List<T>(this); base.ClearItems(); foreach (var i in all) m_detach(i); }
    }

    public sealed class ResourceDictionary : IDictionary<string, object>
    {
        readonly Dictionary<string, object> m_items = new Dictionary<string, object>();
        readonly List<ResourceDictionary> m_merged = new List<ResourceDictionary>();
        public ICollection<ResourceDictionary> MergedDictionaries => m_merged;
        public Uri Source { get; set; }
        public void Add(Style style) => m_items[style.Class ?? style.TargetType.FullName] = style;
        public void Add(ResourceDictionary merged) => m_merged.Add(merged);
        public object this[string key]
        {
            get { if (TryGetValue(key, out var v)) return v; throw new KeyNotFoundException(key); }
            set { m_items[key] = value; }
        }
        public ICollection<string> Keys => m_items.Keys;
        public ICollection<object> Values => m_items.Values;
        public int Count => m_items.Count;
        public bool IsReadOnly => false;
        public void Add(string key, object value) => m_items[key] = value;
        public void Add(KeyValuePair<string, object> item) => m_items[item.Key] = item.Value;
        public void Clear() => m_items.Clear();
        public bool Contains(KeyValuePair<string, object> item) => m_items.ContainsKey(item.Key);
        public bool ContainsKey(string key) => TryGetValue(key, out _);
        public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) => ((ICollection<KeyValuePair<string, object>>)m_items).CopyTo(array, arrayIndex);
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => m_items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => m_items.GetEnumerator();
        public bool Remove(string key) => m_items.Remove(key);
        public bool Remove(KeyValuePair<string, object> item) => m_items.Remove(item.Key);
        public bool TryGetValue(string key, out object value)
        {
            if (m_items.TryGetValue(key, out value)) return true;
            foreach (var m in m_merged) if (m.TryGetValue(key, out value)) return true;
            return false;
        }
    }

    public sealed class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
        public string TargetName { get; set; }

        internal void Apply(BindableObject target)
        {
            var t = target;
            if (TargetName != null && target is Element e) t = e.FindByName(TargetName) as BindableObject ?? target;
            if (Value is BindingBase b) t.SetBinding(Property, b);
            else t.SetValue(Property, Value);
        }
    }

    [ContentProperty("Setters")]
    public sealed class Style
    {
        public Style(Type targetType) { TargetType = targetType; }
        public Type TargetType { get; }
        public Style BasedOn { get; set; }
        public string BaseResourceKey { get; set; }
        public bool ApplyToDerivedTypes { get; set; }
        public bool CanCascade { get; set; }
        public string Class { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();
        public IList<TriggerBase> Triggers { get; } = new List<TriggerBase>();
        public IList<Behavior> Behaviors { get; } = new List<Behavior>();

        internal void Apply(BindableObject target)
        {
            BasedOn?.Apply(target);
            foreach (var s in Setters) s.Apply(target);
            if (target is VisualElement v) foreach (var t in Triggers) v.Triggers.Add(t);
        }

        /// <summary>
        /// Unapply has an empty body here. When StyleProperty changes, the old style's setter
        /// values and the triggers it added stay on the element. Xamarin.Forms removes them.
        /// </summary>
        internal void Unapply(BindableObject target) { }
    }
}
