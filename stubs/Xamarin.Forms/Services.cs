// Stand-in for Xamarin.Forms: DependencyService, MessagingCenter, Device and platform values.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Mono.Android")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Plugin.Segmented")]

namespace Xamarin.Forms
{
    /// <summary>
    /// Imitates Xamarin.Forms services with fixed Android phone answers. Device reports Android and
    /// a phone whatever the machine, passes main-thread calls and timers to Internals.UiThread, and
    /// only records the addresses given to OpenUri. DependencyService finds implementors through
    /// the [Dependency] attributes of the loaded assemblies. MessagingCenter keeps its subscribers
    /// in one static list under weak references.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class DependencyAttribute : Attribute
    {
        public DependencyAttribute(Type implementorType) { Implementor = implementorType; }
        public Type Implementor { get; }
    }

    public enum DependencyFetchTarget { GlobalInstance, NewInstance }

    public static class DependencyService
    {
        static readonly object s_lock = new object();
        static readonly Dictionary<Type, Type> s_types = new Dictionary<Type, Type>();
        static readonly Dictionary<Type, object> s_instances = new Dictionary<Type, object>();
        static readonly HashSet<Assembly> s_scanned = new HashSet<Assembly>();

        static void Scan()
        {
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!s_scanned.Add(a) || a.IsDynamic) continue;
                foreach (var d in a.GetCustomAttributes<DependencyAttribute>())
                    s_types[d.Implementor] = d.Implementor;
            }
        }

        static Type FindImplementor(Type contract)
        {
            if (s_types.TryGetValue(contract, out var t)) return t;
            foreach (var impl in s_types.Values)
                if (contract.IsAssignableFrom(impl)) { s_types[contract] = impl; return impl; }
            return null;
        }

        public static T Get<T>(DependencyFetchTarget fetchTarget = DependencyFetchTarget.GlobalInstance) where T : class
        {
            lock (s_lock)
            {
                if (fetchTarget == DependencyFetchTarget.GlobalInstance && s_instances.TryGetValue(typeof(T), out var o)) return (T)o;
                Scan();
                var impl = FindImplementor(typeof(T));
                if (impl == null) return null;
                if (fetchTarget == DependencyFetchTarget.NewInstance) return (T)Activator.CreateInstance(impl);
                foreach (var kv in s_instances) if (kv.Value != null && kv.Value.GetType() == impl) { s_instances[typeof(T)] = kv.Value; return (T)kv.Value; }
                var inst = Activator.CreateInstance(impl);
                s_instances[typeof(T)] = inst;
                return (T)inst;
            }
        }

        public static T Resolve<T>(DependencyFetchTarget fallbackFetchTarget = DependencyFetchTarget.GlobalInstance) where T : class => Get<T>(fallbackFetchTarget);

        public static void Register<T>() where T : class { lock (s_lock) s_types[typeof(T)] = typeof(T); }
        public static void Register<T, TImpl>() where T : class where TImpl : class, T { lock (s_lock) { s_types[typeof(T)] = typeof(TImpl); s_instances.Remove(typeof(T)); } }
        public static void RegisterSingleton<T>(T instance) where T : class { lock (s_lock) s_instances[typeof(T)] = instance; }
    }

    public interface IMessagingCenter { }

    public class MessagingCenter : IMessagingCenter
    {
        public static IMessagingCenter Instance { get; } = new MessagingCenter();

        sealed class Sub
        {
            public WeakReference Subscriber;
            public string Message;
            public Type Sender;
            public Type Args;
            public object Source;
            public Action<object, object> Callback;
        }

        static readonly List<Sub> s_subs = new List<Sub>();

        static void Add(object subscriber, string message, Type sender, Type args, object source, Action<object, object> callback)
        {
            if (subscriber == null) throw new ArgumentNullException(nameof(subscriber));
            lock (s_subs) s_subs.Add(new Sub { Subscriber = new WeakReference(subscriber), Message = message, Sender = sender, Args = args, Source = source, Callback = callback });
        }

        static void Remove(object subscriber, string message, Type sender, Type args)
        {
            lock (s_subs) s_subs.RemoveAll(s => s.Message == message && s.Sender == sender && s.Args == args && (!s.Subscriber.IsAlive || ReferenceEquals(s.Subscriber.Target, subscriber)));
        }

        static void Deliver(object sender, string message, Type senderType, Type args, object arg)
        {
            List<Sub> targets;
            lock (s_subs)
            {
                s_subs.RemoveAll(s => !s.Subscriber.IsAlive);
                // A subscription here also matches senders whose type derives from the subscribed
                // sender type. Xamarin.Forms delivers only when the sender type is exactly the one
                // used to subscribe.
                targets = s_subs.Where(s => s.Message == message && s.Sender.IsAssignableFrom(senderType) && s.Args == args && (s.Source == null || ReferenceEquals(s.Source, sender))).ToList();
            }
            foreach (var s in targets)
            {
                bool still;
                lock (s_subs) still = s_subs.Contains(s);
                if (still) s.Callback(sender, arg);
            }
        }

        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class
            => Add(subscriber, message, typeof(TSender), null, source, (s, a) => callback((TSender)s));
        public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class
            => Add(subscriber, message, typeof(TSender), typeof(TArgs), source, (s, a) => callback((TSender)s, (TArgs)a));
        public static void Send<TSender>(TSender sender, string message) where TSender : class
            => Deliver(sender, message, typeof(TSender), null, null);
        public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class
            => Deliver(sender, message, typeof(TSender), typeof(TArgs), args);
        public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class
            => Remove(subscriber, message, typeof(TSender), null);
        public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class
            => Remove(subscriber, message, typeof(TSender), typeof(TArgs));
    }

    public enum TargetIdiom { Unsupported, Phone, Tablet, Desktop, TV, Watch }
    public enum TargetPlatform { Other, iOS, Android, WinPhone, Windows }

    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";
        public const string UWP = "UWP";
        public const string macOS = "macOS";
        public const string GTK = "GTK";
        public const string Tizen = "Tizen";
        public const string WPF = "WPF";

        /// <summary>
        /// These report Android, a phone and left-to-right whatever the machine, where
        /// Xamarin.Forms reports the device it runs on.
        /// </summary>
        public static string RuntimePlatform => Android;
        public static TargetIdiom Idiom => TargetIdiom.Phone;
        public static TargetPlatform OS => TargetPlatform.Android;
        public static FlowDirection FlowDirection => FlowDirection.LeftToRight;
        public static bool IsInvokeRequired => !Internals.UiThread.Current.IsUiThread;

        public static void BeginInvokeOnMainThread(Action action) => Internals.UiThread.BeginInvoke(action);

        public static Task InvokeOnMainThreadAsync(Action action)
        {
            var tcs = new TaskCompletionSource<bool>();
            BeginInvokeOnMainThread(() => { try { action(); tcs.SetResult(true); } catch (Exception e) { tcs.SetException(e); } });
            return tcs.Task;
        }

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> func)
        {
            var tcs = new TaskCompletionSource<T>();
            BeginInvokeOnMainThread(() => { try { tcs.SetResult(func()); } catch (Exception e) { tcs.SetException(e); } });
            return tcs.Task;
        }

        public static Task InvokeOnMainThreadAsync(Func<Task> func)
        {
            var tcs = new TaskCompletionSource<bool>();
            BeginInvokeOnMainThread(async () => { try { await func(); tcs.SetResult(true); } catch (Exception e) { tcs.SetException(e); } });
            return tcs.Task;
        }

        public static void StartTimer(TimeSpan interval, Func<bool> callback) => Internals.UiThread.StartTimer(interval, callback);

        /// <summary>
        /// Each NamedSize maps to a fixed number here, and targetElementType, like useOldSizes
        /// below, is ignored. Xamarin.Forms asks the platform and can vary the size by element
        /// type.
        /// </summary>
        public static double GetNamedSize(NamedSize size, Type targetElementType)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 24;
                case NamedSize.Header: return 14;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }

        public static double GetNamedSize(NamedSize size, Element targetElement) => GetNamedSize(size, targetElement?.GetType());
        public static double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => GetNamedSize(size, targetElementType);

        /// <summary>
        /// The stub always returns the Android argument.
        /// </summary>
        public static T OnPlatform<T>(T iOS, T Android, T WinPhone) => Android;
        public static void OnPlatform(Action iOS = null, Action Android = null, Action WinPhone = null, Action Default = null) => (Android ?? Default)?.Invoke();
        /// <summary>
        /// Nothing is opened here, unlike Xamarin.Forms, which hands the address to the platform.
        /// The address is only appended to OpenedUris.
        /// </summary>
        public static void OpenUri(Uri uri) { lock (OpenedUris) OpenedUris.Add(uri.ToString()); }

        /// <summary>The addresses the app asked the phone to open.</summary>
        public static readonly List<string> OpenedUris = new List<string>();

        public static class Styles
        {
            public static readonly Style BodyStyle = new Style(typeof(Label));
            public static readonly Style TitleStyle = new Style(typeof(Label));
            public static readonly Style SubtitleStyle = new Style(typeof(Label));
            public static readonly Style CaptionStyle = new Style(typeof(Label));
            public static readonly Style ListItemTextStyle = new Style(typeof(Label));
            public static readonly Style ListItemDetailTextStyle = new Style(typeof(Label));
        }
    }

    public sealed class On
    {
        public IList<string> Platform { get; set; } = new List<string>();
        public object Value { get; set; }
    }

    [ContentProperty("Platforms")]
    public class OnPlatform<T>
    {
        T m_android;
        bool m_androidSet;
        public IList<On> Platforms { get; } = new List<On>();
        public T Default { get; set; }
        public T Android { get { return m_android; } set { m_android = value; m_androidSet = true; } }
        public T iOS { get; set; }
        public static implicit operator T(OnPlatform<T> onPlatform)
        {
            foreach (var on in onPlatform.Platforms)
                if (on.Platform.Contains(Device.Android))
                    return (T)Internals.TypeConversion.ConvertTo(on.Value, typeof(T));
            return onPlatform.m_androidSet ? onPlatform.m_android : onPlatform.Default;
        }
    }

    public class OnIdiom<T>
    {
        public T Phone { get; set; }
        public T Tablet { get; set; }
        public T Desktop { get; set; }
        public T Default { get; set; }
        public static implicit operator T(OnIdiom<T> onIdiom) => onIdiom.Phone;
    }
}

namespace Xamarin.Forms.Internals
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public PreserveAttribute() { }
        public PreserveAttribute(bool allMembers, bool conditional) { }
        public bool AllMembers;
        public bool Conditional;
    }
}

namespace Xamarin.Forms.Xaml
{
    [Flags]
    public enum XamlCompilationOptions { Skip = 1, Compile = 2 }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) { XamlCompilationOptions = xamlCompilationOptions; }
        public XamlCompilationOptions XamlCompilationOptions { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class XamlFilePathAttribute : Attribute
    {
        public XamlFilePathAttribute(string filePath = "") { }
    }

    public interface IMarkupExtension
    {
        object ProvideValue(IServiceProvider serviceProvider);
    }

    public interface IMarkupExtension<out T> : IMarkupExtension
    {
        new T ProvideValue(IServiceProvider serviceProvider);
    }

    public interface IProvideValueTarget
    {
        object TargetObject { get; }
        object TargetProperty { get; }
    }

    public interface IRootObjectProvider
    {
        object RootObject { get; }
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message) : base(message) { }
        public XamlParseException(string message, Exception inner) : base(message, inner) { }
    }
}
