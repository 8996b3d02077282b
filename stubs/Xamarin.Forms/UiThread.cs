// Stand-in for Xamarin.Forms: the phone's one UI thread (a SynchronizationContext) and value conversion.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace Xamarin.Forms.Internals
{
    /// <summary>The phone's UI thread: every handler, BeginInvokeOnMainThread, timer and await continuation runs here.</summary>
    public sealed class UiThread : SynchronizationContext
    {
        static UiThread s_current;
        readonly BlockingCollection<Action> m_queue = new BlockingCollection<Action>();
        readonly List<(DateTime due, Action action)> m_timers = new List<(DateTime, Action)>();
        readonly Thread m_thread;
        int m_operations;
        int m_busy;

        public static UiThread Current => s_current ?? (s_current = new UiThread());

        /// <summary>Number of alerts and prompts that wait for the user.</summary>
        public static int WaitingForUser;

        UiThread()
        {
            m_thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
            m_thread.Start();
        }

        public bool IsUiThread => Thread.CurrentThread == m_thread;

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var a in m_queue.GetConsumingEnumerable())
            {
                // An exception from a queued action is written to the error stream and the loop
                // takes the next action. On a device, an unhandled exception on the UI thread ends
                // the app.
                try { a(); }
                catch (Exception e) { Console.Error.WriteLine("UI thread: " + e); }
                finally { Interlocked.Decrement(ref m_busy); }
            }
        }

        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsUiThread) { d(state); return; }
            Invoke(() => d(state));
        }

        public override void OperationStarted() => Interlocked.Increment(ref m_operations);
        public override void OperationCompleted() => Interlocked.Decrement(ref m_operations);
        public override SynchronizationContext CreateCopy() => this;

        void Enqueue(Action a)
        {
            Interlocked.Increment(ref m_busy);
            m_queue.Add(a);
        }

        public static void Run(Action a)
        {
            if (Current.IsUiThread) a(); else Current.Enqueue(a);
        }

        public static void BeginInvoke(Action a) => Current.Enqueue(a);

        /// <summary>Runs the action on the UI thread and waits for it.</summary>
        public static void Invoke(Action a)
        {
            var u = Current;
            if (u.IsUiThread) { a(); return; }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                u.Enqueue(() => { try { a(); } catch (Exception e) { error = e; } finally { done.Set(); } });
                done.Wait();
            }
            if (error != null) throw new AggregateException(error);
        }

        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            var u = Current;
            Timer timer = null;
            timer = new Timer(_ => u.Enqueue(() =>
            {
                bool again;
                // A callback that throws is logged and its timer is stopped. With
                // Device.StartTimer on a device, the exception is not caught and ends the app.
                try { again = callback(); } catch (Exception e) { Console.Error.WriteLine("timer: " + e); again = false; }
                if (again) timer.Change(interval, Timeout.InfiniteTimeSpan); else timer.Dispose();
            }), null, interval, Timeout.InfiniteTimeSpan);
        }

        /// <summary>True when nothing is queued and every running handler waits only for the user.</summary>
        public bool IsIdle => Volatile.Read(ref m_busy) == 0 && Volatile.Read(ref m_operations) <= Volatile.Read(ref WaitingForUser);

        /// <summary>Waits until the UI thread is idle for a short quiet time, or the timeout passes.</summary>
        public static bool WaitIdle(TimeSpan timeout, int quietMs = 150)
        {
            var u = Current;
            var end = DateTime.UtcNow + timeout;
            var quietSince = DateTime.MaxValue;
            while (DateTime.UtcNow < end)
            {
                if (u.IsIdle)
                {
                    if (quietSince == DateTime.MaxValue) quietSince = DateTime.UtcNow;
                    if ((DateTime.UtcNow - quietSince).TotalMilliseconds >= quietMs) return true;
                }
                else quietSince = DateTime.MaxValue;
                Thread.Sleep(10);
            }
            return false;
        }
    }

    public static class TypeConversion
    {
        public static object ConvertTo(object value, Type target)
        {
            if (target == null || target == typeof(object)) return value;
            if (value == null)
                return target.IsValueType && Nullable.GetUnderlyingType(target) == null ? Activator.CreateInstance(target) : null;
            if (target.IsInstanceOfType(value)) return value;
            var under = Nullable.GetUnderlyingType(target) ?? target;
            if (under.IsInstanceOfType(value)) return value;
            if (value is string s) return FromString(s, under);
            if (under == typeof(string)) return System.Convert.ToString(value, CultureInfo.CurrentCulture);
            var implicitOp = FindImplicit(under, value.GetType());
            if (implicitOp != null) return implicitOp.Invoke(null, new[] { value });
            if (under.IsEnum) return Enum.ToObject(under, value);
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(under))
                return System.Convert.ChangeType(value, under, CultureInfo.InvariantCulture);
            return value;
        }

        static System.Reflection.MethodInfo FindImplicit(Type target, Type from)
        {
            foreach (var declaring in new[] { target, from })
                foreach (var m in declaring.GetMethods(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
                    if ((m.Name == "op_Implicit" || m.Name == "op_Explicit") && m.GetParameters()[0].ParameterType.IsAssignableFrom(from) && target.IsAssignableFrom(m.ReturnType))
                        return m;
            return null;
        }

        public static object FromString(string s, Type t)
        {
            var inv = CultureInfo.InvariantCulture;
            if (t == typeof(string) || t == typeof(object)) return s;
            if (t.IsEnum)
            {
                var parts = s.Split(new[] { ',', '|' }, StringSplitOptions.RemoveEmptyEntries);
                long v = 0;
                foreach (var p in parts) v |= System.Convert.ToInt64(Enum.Parse(t, p.Trim().Replace(t.Name + ".", ""), true));
                return Enum.ToObject(t, v);
            }
            if (t == typeof(bool)) return bool.Parse(s.Trim());
            if (t == typeof(int)) return int.Parse(s.Trim(), inv);
            if (t == typeof(long)) return long.Parse(s.Trim(), inv);
            if (t == typeof(double))
            {
                if (Enum.TryParse<NamedSize>(s.Trim(), true, out var ns) && !double.TryParse(s, NumberStyles.Float, inv, out _)) return Device.GetNamedSize(ns, typeof(Label));
                return double.Parse(s.Trim(), NumberStyles.Float, inv);
            }
            if (t == typeof(float)) return float.Parse(s.Trim(), inv);
            if (t == typeof(decimal)) return decimal.Parse(s.Trim(), inv);
            if (t == typeof(Color)) return Color.Parse(s);
            if (t == typeof(Thickness)) return Thickness.Parse(s);
            if (t == typeof(GridLength)) return GridLength.Parse(s);
            if (t == typeof(Rectangle)) return Rectangle.Parse(s);
            if (t == typeof(CornerRadius))
            {
                var d = Array.ConvertAll(s.Split(','), x => double.Parse(x.Trim(), inv));
                return d.Length == 1 ? new CornerRadius(d[0]) : new CornerRadius(d[0], d[1], d[2], d[3]);
            }
            if (t == typeof(LayoutOptions))
            {
                var f = typeof(LayoutOptions).GetField(s.Trim().Replace("LayoutOptions.", ""));
                return f.GetValue(null);
            }
            if (t == typeof(Keyboard)) return typeof(Keyboard).GetProperty(s.Trim().Replace("Keyboard.", "")).GetValue(null);
            if (t == typeof(TimeSpan)) return TimeSpan.Parse(s, inv);
            if (t == typeof(DateTime)) return DateTime.Parse(s, inv);
            if (t == typeof(Uri)) return new Uri(s, UriKind.RelativeOrAbsolute);
            if (t == typeof(Type)) return Xaml.XamlLoader.ResolveTypeName(s, null);
            if (typeof(ImageSource).IsAssignableFrom(t)) return (ImageSource)s;
            if (typeof(WebViewSource).IsAssignableFrom(t)) return (WebViewSource)s;
            if (t == typeof(FormattedString)) return (FormattedString)s;
            if (t == typeof(Font)) return Font.SystemFontOfSize(double.TryParse(s, NumberStyles.Float, inv, out var fs) ? fs : 14);
            if (t == typeof(IItemsLayout) || t == typeof(LinearItemsLayout) || t == typeof(GridItemsLayout))
            {
                // "VerticalList", "HorizontalList", "VerticalGrid, 4", "HorizontalGrid, 2"
                var orientation = s.Contains("Horizontal") ? ItemsLayoutOrientation.Horizontal : ItemsLayoutOrientation.Vertical;
                if (s.Contains("Grid"))
                {
                    var comma = s.IndexOf(',');
                    return new GridItemsLayout(comma < 0 ? 1 : int.Parse(s.Substring(comma + 1).Trim(), inv), orientation);
                }
                return orientation == ItemsLayoutOrientation.Horizontal ? LinearItemsLayout.Horizontal : LinearItemsLayout.Vertical;
            }
            if (t == typeof(System.Collections.Generic.IList<string>) || t == typeof(System.Collections.Generic.List<string>))
                return new System.Collections.Generic.List<string>(s.Split(','));
            var fromString = FindImplicit(t, typeof(string));
            if (fromString != null) return fromString.Invoke(null, new object[] { s });
            var conv = System.ComponentModel.TypeDescriptor.GetConverter(t);
            if (conv != null && conv.CanConvertFrom(typeof(string))) return conv.ConvertFromInvariantString(s);
            throw new FormatException("Cannot convert \"" + s + "\" to " + t.Name);
        }
    }
}
