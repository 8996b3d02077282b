// Stand-in for Xamarin.Forms: bindable properties, bindings and the binding context.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    /// <summary>
    /// Imitates the Xamarin.Forms property system. Each object keeps its property values in its own
    /// dictionary, and defaults come from the BindableProperty. A Binding walks its dotted path by
    /// reflection through PropertyPath and subscribes to PropertyChanged at each step. When one of
    /// those events fires, it refreshes the target.
    /// </summary>
    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public sealed class BindableProperty
    {
        public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate bool ValidateValueDelegate(BindableObject bindable, object value);
        public delegate object CoerceValueDelegate(BindableObject bindable, object value);
        public delegate object CreateDefaultValueDelegate(BindableObject bindable);

        public static readonly object UnsetValue = new object();

        public string PropertyName { get; private set; }
        public Type ReturnType { get; private set; }
        public Type DeclaringType { get; private set; }
        public object DefaultValue { get; private set; }
        public BindingMode DefaultBindingMode { get; private set; }
        public bool IsAttached { get; private set; }
        public bool IsReadOnly { get; private set; }
        internal BindingPropertyChangedDelegate PropertyChanged;
        internal BindingPropertyChangingDelegate PropertyChanging;
        internal ValidateValueDelegate ValidateValue;
        internal CoerceValueDelegate CoerceValue;
        internal CreateDefaultValueDelegate DefaultValueCreator;

        /// <summary>
        /// Xamarin.Forms throws ArgumentNullException for a null property name, return type or
        /// declaring type, and ArgumentException when a non-null default does not match the return
        /// type. This stub checks none of these.
        /// </summary>
        static BindableProperty Make(string name, Type returnType, Type declaringType, object defaultValue, BindingMode mode,
            ValidateValueDelegate validate, BindingPropertyChangedDelegate changed, BindingPropertyChangingDelegate changing,
            CoerceValueDelegate coerce, CreateDefaultValueDelegate creator, bool attached)
        {
            if (defaultValue == null && returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null)
                defaultValue = Activator.CreateInstance(returnType);
            return new BindableProperty
            {
                PropertyName = name, ReturnType = returnType, DeclaringType = declaringType, DefaultValue = defaultValue,
                DefaultBindingMode = mode == BindingMode.Default ? BindingMode.OneWay : mode, ValidateValue = validate,
                PropertyChanged = changed, PropertyChanging = changing, CoerceValue = coerce, DefaultValueCreator = creator, IsAttached = attached
            };
        }

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => Make(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator, false);

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => Make(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator, true);

        public static BindablePropertyKey CreateReadOnly(string propertyName, Type returnType, Type declaringType, object defaultValue,
            BindingMode defaultBindingMode = BindingMode.OneWayToSource, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
        {
            var p = Make(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator, false);
            p.IsReadOnly = true;
            return new BindablePropertyKey(p);
        }

        public static BindableProperty Create<TDeclarer, TPropertyType>(System.Linq.Expressions.Expression<Func<TDeclarer, TPropertyType>> getter,
            TPropertyType defaultValue, BindingMode defaultBindingMode = BindingMode.OneWay)
        {
            var name = ((System.Linq.Expressions.MemberExpression)getter.Body).Member.Name;
            return Create(name, typeof(TPropertyType), typeof(TDeclarer), defaultValue, defaultBindingMode);
        }

        internal object GetDefault(BindableObject o) => DefaultValueCreator != null ? DefaultValueCreator(o) : DefaultValue;

        public override string ToString() => DeclaringType?.Name + "." + PropertyName;
    }

    public sealed class BindablePropertyKey
    {
        internal BindablePropertyKey(BindableProperty p) { BindableProperty = p; }
        public BindableProperty BindableProperty { get; }
    }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        readonly Dictionary<BindableProperty, object> m_values = new Dictionary<BindableProperty, object>();
        readonly Dictionary<BindableProperty, BindingBase> m_bindings = new Dictionary<BindableProperty, BindingBase>();
        object m_bindingContext;
        bool m_contextSet;

        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangingEventHandler PropertyChanging;
        public event EventHandler BindingContextChanged;

        public static readonly BindableProperty BindingContextProperty =
            BindableProperty.Create("BindingContext", typeof(object), typeof(BindableObject), null,
                propertyChanged: (b, o, n) => b.OnBindingContextPropertyChanged());

        public object BindingContext
        {
            get { return m_bindingContext; }
            set { m_contextSet = true; SetInheritedBindingContext(value); }
        }

        internal bool HasOwnBindingContext => m_contextSet;

        internal void SetInheritedBindingContext(object value)
        {
            if (ReferenceEquals(m_bindingContext, value) && value != null) return;
            m_bindingContext = value;
            OnBindingContextPropertyChanged();
        }

        public static void SetInheritedBindingContext(BindableObject bindable, object value)
        {
            if (!bindable.m_contextSet) bindable.SetInheritedBindingContext(value);
        }

        void OnBindingContextPropertyChanged()
        {
            foreach (var kv in new List<KeyValuePair<BindableProperty, BindingBase>>(m_bindings))
                kv.Value.Apply(this, kv.Key, m_bindingContext);
            OnBindingContextChanged();
            OnPropertyChanged("BindingContext");
        }

        protected virtual void OnBindingContextChanged()
        {
            BindingContextChanged?.Invoke(this, EventArgs.Empty);
        }

        public object GetValue(BindableProperty property)
        {
            if (property == null) throw new ArgumentNullException(nameof(property));
            if (property == BindingContextProperty) return m_bindingContext;
            if (m_values.TryGetValue(property, out var v)) return v;
            var d = property.GetDefault(this);
            if (property.DefaultValueCreator != null) m_values[property] = d;
            return d;
        }

        public bool IsSet(BindableProperty property) => m_values.ContainsKey(property);

        /// <summary>
        /// Xamarin.Forms throws InvalidOperationException when a read-only property is set through
        /// its BindableProperty rather than its key. This overload and the key overload both reach
        /// SetValueCore with no IsReadOnly check.
        /// </summary>
        public void SetValue(BindableProperty property, object value) => SetValueCore(property, value, true);
        public void SetValue(BindablePropertyKey key, object value) => SetValueCore(key.BindableProperty, value, true);

        internal void SetValueFromBinding(BindableProperty property, object value) => SetValueCore(property, value, false);

        void SetValueCore(BindableProperty property, object value, bool fromUser)
        {
            if (property == BindingContextProperty) { BindingContext = value; return; }
            value = Internals.TypeConversion.ConvertTo(value, property.ReturnType);
            if (property.ValidateValue != null && !property.ValidateValue(this, value))
                throw new ArgumentException("Value was an invalid value for " + property.PropertyName, nameof(value));
            if (property.CoerceValue != null) value = property.CoerceValue(this, value);
            var old = GetValue(property);
            bool had = m_values.ContainsKey(property);
            if (had && Equals(old, value))
            {
                if (fromUser) PushToSource(property, value);
                return;
            }
            property.PropertyChanging?.Invoke(this, old, value);
            OnPropertyChanging(property.PropertyName);
            m_values[property] = value;
            // This block is empty, so a one-way binding stays attached after a local value is set,
            // and its next Refresh overwrites that value. Xamarin.Forms removes a one-way binding
            // when a local value is set.
            if (fromUser && m_bindings.TryGetValue(property, out var b) && b.EffectiveMode(property) == BindingMode.OneWay && !(b is TemplateBindingMarker))
            {
                // a local value replaces a one-way binding, as on the real platform
            }
            if (!Equals(old, value))
            {
                property.PropertyChanged?.Invoke(this, old, value);
                OnPropertyChanged(property.PropertyName);
            }
            if (fromUser) PushToSource(property, value);
        }

        void PushToSource(BindableProperty property, object value)
        {
            if (m_bindings.TryGetValue(property, out var b))
            {
                var mode = b.EffectiveMode(property);
                if (mode == BindingMode.TwoWay || mode == BindingMode.OneWayToSource)
                    b.WriteBack(this, property, value);
            }
        }

        /// <summary>
        /// Xamarin.Forms throws InvalidOperationException when a read-only property is cleared
        /// through its BindableProperty rather than its key. This stub clears it either way.
        /// </summary>
        public void ClearValue(BindableProperty property)
        {
            var old = GetValue(property);
            if (m_values.Remove(property))
            {
                var n = GetValue(property);
                if (!Equals(old, n)) { property.PropertyChanged?.Invoke(this, old, n); OnPropertyChanged(property.PropertyName); }
            }
        }

        public void ClearValue(BindablePropertyKey key) => ClearValue(key.BindableProperty);

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            if (m_bindings.TryGetValue(targetProperty, out var old)) old.Unapply();
            m_bindings[targetProperty] = binding;
            binding.Apply(this, targetProperty, m_bindingContext);
        }

        public void RemoveBinding(BindableProperty property)
        {
            if (m_bindings.TryGetValue(property, out var b)) { b.Unapply(); m_bindings.Remove(property); }
        }

        internal BindingBase GetBinding(BindableProperty p) => m_bindings.TryGetValue(p, out var b) ? b : null;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanging([CallerMemberName] string propertyName = null)
        {
            PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));
        }

        protected void ApplyBindings() => OnBindingContextPropertyChanged();
    }

    internal interface TemplateBindingMarker { }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default,
            IValueConverter converter = null, string stringFormat = null)
            => self.SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));
    }

    public abstract class BindingBase
    {
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }
        public object TargetNullValue { get; set; }
        public object FallbackValue { get; set; }

        internal BindingMode EffectiveMode(BindableProperty p) => Mode == BindingMode.Default ? p.DefaultBindingMode : Mode;
        internal abstract void Apply(BindableObject target, BindableProperty property, object context);
        internal abstract void WriteBack(BindableObject target, BindableProperty property, object value);
        internal abstract void Unapply();
    }

    public sealed class Binding : BindingBase
    {
        public const string SelfPath = ".";
        public string Path { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object Source { get; set; }
        public string UpdateSourceEventName { get; set; }

        BindableObject m_target;
        BindableProperty m_property;
        object m_context;
        readonly List<(INotifyPropertyChanged obj, PropertyChangedEventHandler h)> m_subs = new List<(INotifyPropertyChanged, PropertyChangedEventHandler)>();

        public Binding() { Path = SelfPath; }

        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null,
            object converterParameter = null, string stringFormat = null, object source = null)
        {
            Path = path ?? SelfPath; Mode = mode; Converter = converter; ConverterParameter = converterParameter;
            StringFormat = stringFormat; Source = source;
        }

        internal override void Apply(BindableObject target, BindableProperty property, object context)
        {
            m_target = target; m_property = property; m_context = context;
            Refresh();
        }

        object Root => Source is RelativeBindingSource r ? r.Resolve(m_target) : (Source ?? m_context);

        void Refresh()
        {
            Unsubscribe();
            var mode = EffectiveMode(m_property);
            object value = null;
            bool ok = TryResolve(Root, true, out var last, out var lastName, out value);
            if (mode == BindingMode.OneWayToSource)
            {
                if (ok || last != null) WriteBack(m_target, m_property, m_target.GetValue(m_property));
                return;
            }
            if (!ok)
            {
                if (FallbackValue != null) m_target.SetValueFromBinding(m_property, FallbackValue);
                else if (Root == null || last == null) m_target.SetValueFromBinding(m_property, m_property.GetDefault(m_target));
                return;
            }
            if (value == null && TargetNullValue != null) value = TargetNullValue;
            if (Converter != null) value = Converter.Convert(value, m_property.ReturnType, ConverterParameter, CultureInfo.CurrentUICulture);
            if (StringFormat != null && value != null) value = string.Format(StringFormat, value);
            if (value == BindableProperty.UnsetValue) value = m_property.GetDefault(m_target);
            try { m_target.SetValueFromBinding(m_property, value); }
            catch (Exception) { }
        }

        internal static string[] Split(string path)
        {
            if (string.IsNullOrWhiteSpace(path) || path.Trim() == SelfPath) return new string[0];
            var parts = new List<string>();
            foreach (var raw in path.Trim().Split('.'))
            {
                var p = raw.Trim();
                int i = p.IndexOf('[');
                if (i > 0) { parts.Add(p.Substring(0, i)); p = p.Substring(i); }
                while (p.StartsWith("["))
                {
                    int j = p.IndexOf(']');
                    parts.Add(p.Substring(0, j + 1));
                    p = p.Substring(j + 1);
                }
                if (p.Length > 0) parts.Add(p);
            }
            return parts.ToArray();
        }

        bool TryResolve(object root, bool subscribe, out object lastObj, out string lastName, out object value)
        {
            var parts = Split(Path);
            object cur = root; lastObj = null; lastName = null; value = null;
            if (cur == null) return false;
            for (int i = 0; i < parts.Length; i++)
            {
                if (cur == null) return false;
                var name = parts[i];
                if (subscribe && cur is INotifyPropertyChanged npc)
                {
                    var watched = name.StartsWith("[") ? "Item" : name;
                    PropertyChangedEventHandler h = (s, e) =>
                    {
                        if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == watched || e.PropertyName.StartsWith("Item"))
                            Refresh();
                    };
                    npc.PropertyChanged += h;
                    m_subs.Add((npc, h));
                }
                lastObj = cur; lastName = name;
                if (!Internals.PropertyPath.TryGet(cur, name, out cur)) return false;
            }
            value = parts.Length == 0 ? root : cur;
            return true;
        }

        internal override void WriteBack(BindableObject target, BindableProperty property, object value)
        {
            var parts = Split(Path);
            if (parts.Length == 0) return;
            object cur = Root;
            for (int i = 0; i < parts.Length - 1 && cur != null; i++)
                if (!Internals.PropertyPath.TryGet(cur, parts[i], out cur)) return;
            if (cur == null) return;
            if (Converter != null) value = Converter.ConvertBack(value, typeof(object), ConverterParameter, CultureInfo.CurrentUICulture);
            Internals.PropertyPath.TrySet(cur, parts[parts.Length - 1], value);
        }

        void Unsubscribe()
        {
            foreach (var (o, h) in m_subs) o.PropertyChanged -= h;
            m_subs.Clear();
        }

        internal override void Unapply() => Unsubscribe();
    }

    public enum RelativeBindingSourceMode { TemplatedParent, Self, FindAncestor, FindAncestorBindingContext }

    public sealed class RelativeBindingSource
    {
        public RelativeBindingSourceMode Mode { get; set; }
        public Type AncestorType { get; set; }
        public static RelativeBindingSource Self { get; } = new RelativeBindingSource { Mode = RelativeBindingSourceMode.Self };
        internal object Resolve(BindableObject target)
        {
            if (Mode == RelativeBindingSourceMode.Self) return target;
            // Only the Self mode is handled apart from the ancestor walk. TemplatedParent, or any
            // mode without an AncestorType, resolves to null here. Xamarin.Forms resolves the
            // templated parent and also honours AncestorLevel, which this stub lacks.
            var e = (target as Element)?.Parent;
            while (e != null)
            {
                if (AncestorType != null && AncestorType.IsInstanceOfType(e))
                    return Mode == RelativeBindingSourceMode.FindAncestorBindingContext ? e.BindingContext : e;
                e = e.Parent;
            }
            return null;
        }
    }

    public sealed class TemplateBinding : BindingBase, TemplateBindingMarker
    {
        public string Path { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        /// <summary>
        /// All three members do nothing, so a TemplateBinding leaves its target at its own or
        /// default value. In Xamarin.Forms it reads its path from the templated parent of the
        /// control template.
        /// </summary>
        internal override void Apply(BindableObject target, BindableProperty property, object context) { }
        internal override void WriteBack(BindableObject target, BindableProperty property, object value) { }
        internal override void Unapply() { }
    }
}

namespace Xamarin.Forms.Internals
{
    public static class PropertyPath
    {
        public static bool TryGet(object obj, string name, out object value)
        {
            value = null;
            if (obj == null) return false;
            var t = obj.GetType();
            if (name.StartsWith("["))
            {
                var key = name.Substring(1, name.Length - 2);
                if (obj is System.Collections.IList list && int.TryParse(key, out int idx))
                {
                    if (idx < 0 || idx >= list.Count) return false;
                    value = list[idx]; return true;
                }
                if (obj is System.Collections.IDictionary dict) { value = dict.Contains(key) ? dict[key] : null; return dict.Contains(key); }
                var ip = t.GetProperty("Item", new[] { typeof(string) }) ?? (int.TryParse(key, out _) ? t.GetProperty("Item", new[] { typeof(int) }) : null);
                if (ip == null) return false;
                var arg = ip.GetIndexParameters()[0].ParameterType == typeof(int) ? (object)int.Parse(key) : key;
                value = ip.GetValue(obj, new[] { arg }); return true;
            }
            var p = FindProperty(t, name);
            if (p != null && p.GetIndexParameters().Length == 0) { value = p.GetValue(obj); return true; }
            var f = t.GetField(name, BindingFlags.Public | BindingFlags.Instance);
            if (f != null) { value = f.GetValue(obj); return true; }
            return false;
        }

        static PropertyInfo FindProperty(Type t, string name)
        {
            for (var c = t; c != null; c = c.BaseType)
            {
                var p = c.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (p != null) return p;
            }
            return null;
        }

        public static bool TrySet(object obj, string name, object value)
        {
            var p = FindProperty(obj.GetType(), name);
            if (p == null || !p.CanWrite || p.SetMethod == null || !p.SetMethod.IsPublic) return false;
            try { p.SetValue(obj, TypeConversion.ConvertTo(value, p.PropertyType)); return true; }
            catch { return false; }
        }
    }
}
