// Stand-in for the phone: creates MainActivity as Android does, prints the screen as text and plays the user's touches.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace AgriIot.Phone
{
    public sealed class Phone
    {
        public static readonly TimeSpan CommandTimeout = TimeSpan.FromSeconds(20);
        int m_toastsShown;

        /// <summary>Starts the app: a new MainActivity whose OnCreate loads the App, as Android does at launch.</summary>
        public static Phone Start()
        {
            UiThread.Invoke(() =>
            {
                var activity = new AgriIot.Droid.MainActivity();
                activity.PerformCreate(null);
            });
            UiThread.WaitIdle(CommandTimeout);
            return new Phone();
        }

        public Application App => Application.Current;

        /// <summary>The page the user sees: through navigation stacks and tabs to the innermost page.</summary>
        public Page CurrentPage
        {
            get
            {
                Page p = App?.TopPage;
                while (true)
                {
                    if (p is NavigationPage np && np.CurrentPage != null) p = np.CurrentPage;
                    else if (p is TabbedPage tp && tp.CurrentPage != null) p = tp.CurrentPage;
                    else return p;
                }
            }
        }

        TabbedPage Tabs
        {
            get
            {
                Page p = App?.TopPage;
                while (p != null)
                {
                    if (p is TabbedPage tp) return tp;
                    p = (p as NavigationPage)?.CurrentPage;
                }
                return null;
            }
        }

        public IReadOnlyList<Alert> OpenAlerts { get { lock (Alerts.Open) return Alerts.Open.ToList(); } }

        /// <summary>Runs one command line and returns the screen after it.</summary>
        public string Run(string line)
        {
            line = line.Trim();
            if (line.Length == 0) return Screen();
            var words = line.Split(new[] { ' ' }, 2);
            var verb = words[0];
            var rest = words.Length > 1 ? words[1].Trim() : "";
            string error = null;
            try
            {
                switch (verb)
                {
                    case "show": break;
                    case "wait": Thread.Sleep(int.Parse(rest)); break;
                    case "answer": Answer(rest); break;
                    case "back": UiThread.Invoke(Back); break;
                    case "tab": UiThread.Invoke(() => { var t = Tabs ?? throw new InvalidOperationException("no tabs on this screen"); t.CurrentPage = t.Children[int.Parse(rest)]; }); break;
                    case "tap": UiThread.Invoke(() => Tap(rest)); break;
                    case "toggle": UiThread.Invoke(() => Toggle(rest)); break;
                    case "type":
                        {
                            var parts = rest.Split(new[] { ' ' }, 2);
                            UiThread.Invoke(() => Type(parts[0], parts.Length > 1 ? parts[1] : ""));
                            break;
                        }
                    case "pick":
                        {
                            var parts = rest.Split(' ');
                            UiThread.Invoke(() => ((ItemsViewBase)Find(parts[0])).TapRow(int.Parse(parts[1])));
                            break;
                        }
                    case "choose":
                        {
                            var parts = rest.Split(new[] { ' ' }, 2);
                            UiThread.Invoke(() => Choose(parts[0], parts[1]));
                            break;
                        }
                    default: error = "unknown command: " + verb; break;
                }
            }
            catch (Exception e) { error = (e is AggregateException ae ? ae.InnerException : e).Message; }
            UiThread.WaitIdle(CommandTimeout);
            var screen = Screen();
            return error == null ? screen : "ERROR " + error + "\n" + screen;
        }

        void Answer(string button)
        {
            var alert = OpenAlerts.LastOrDefault() ?? throw new InvalidOperationException("no alert is open");
            if (alert.IsPrompt && !alert.Choices.Contains(button))
            {
                var parts = button.Split(new[] { ' ' }, 2);
                button = parts[0];
                if (parts.Length > 1) alert.Input = parts[1];
            }
            if (!alert.Choices.Contains(button)) throw new InvalidOperationException("the alert has no button " + button);
            UiThread.Invoke(() => alert.Choose(button));
        }

        void Back()
        {
            var top = App.TopPage;
            if (top == null) return;
            if (top.SendBackButtonPressed()) return;
            // When no page handles back and the top page is the main page, the touch does nothing
            // here, whereas Android's default back would leave the activity.
            if (top != App.MainPage) top.Navigation.PopModalAsync();
        }

        /// <summary>The visible element with this x:Name, else with this text.</summary>
        public Element Find(string key)
        {
            var all = VisibleElements().ToList();
            return PageNamed(key, all) ?? all.FirstOrDefault(e => e.StyleId == key)
                ?? all.FirstOrDefault(e => TextOf(e) == key)
                ?? all.FirstOrDefault(e => e is Entry en && en.Placeholder == key)
                ?? all.FirstOrDefault(e => !(e is InputView) && ValueOf(e) == key)   // a custom view showing key (a segment)
                ?? all.FirstOrDefault(e => e is Image img && img.Source?.ToString() == key)   // an unnamed image by the file it shows
                ?? all.FirstOrDefault(e => e is ImageButton ib && ib.Source?.ToString() == key)
                ?? all.FirstOrDefault(e => e is View v && v.GestureRecognizers.Count > 0 && e.GetType().Name == key)   // an unnamed tappable view by its type, as shown
                ?? throw new InvalidOperationException("nothing named or showing \"" + key + "\" on the screen");
        }

        /// <summary>The visible element that the page's own XAML names key (not a list row's element of the same name).</summary>
        Element PageNamed(string key, List<Element> visible)
        {
            var e = CurrentPage?.FindByName(key) as Element;
            return e != null && visible.Contains(e) ? e : null;
        }

        void Tap(string key)
        {
            var page = CurrentPage;
            var item = page?.ToolbarItems.FirstOrDefault(t => t.Text == key || t.StyleId == key);
            if (item != null) { item.Activate(); return; }
            // "MAP marker N|TITLE", "MAP polygon N", "MAP LAT,LNG": a touch on a map drawn by the AMap stand-in, reported to the renderer as the SDK does
            var onMap = System.Text.RegularExpressions.Regex.Match(key, @"^(\S+) (?:marker (.+)|polygon (\d+)|(-?[\d.]+),(-?[\d.]+))$");
            if (onMap.Success && MapOf(onMap.Groups[1].Value) is Com.Amap.Api.Maps.AMap map)
            {
                var markers = map.Markers.Where(m => m.Visible).ToList();
                var arg = onMap.Groups[2].Value;
                if (onMap.Groups[2].Success)
                    map.ClickMarker((int.TryParse(arg, out var n) ? markers.ElementAtOrDefault(n) : markers.FirstOrDefault(m => m.Title == arg)) ?? throw new InvalidOperationException("no marker " + arg + " on the map"));
                else if (onMap.Groups[3].Success)
                {
                    // a point inside the polygon: the mean of its corners
                    var polygon = map.Polygons.ElementAtOrDefault(int.Parse(onMap.Groups[3].Value)) ?? throw new InvalidOperationException("no polygon " + onMap.Groups[3].Value + " on the map");
                    map.ClickMap(new Com.Amap.Api.Maps.Model.LatLng(polygon.Points.Average(p => p.Latitude), polygon.Points.Average(p => p.Longitude)));
                }
                else map.ClickMap(new Com.Amap.Api.Maps.Model.LatLng(double.Parse(onMap.Groups[4].Value, CultureInfo.InvariantCulture), double.Parse(onMap.Groups[5].Value, CultureInfo.InvariantCulture)));
                return;
            }
            // "X #N": the N-th (from 0) element that is named or shows X and takes a tap (two add buttons of one image)
            var nth = System.Text.RegularExpressions.Regex.Match(key, @"^(.+) #(\d+)$");
            if (nth.Success)
            {
                var name = nth.Groups[1].Value;
                var hit = VisibleElements().Where(x => (x.StyleId == name || TextOf(x) == name || ImageOf(x) == name) && TakesTap(x)).ElementAtOrDefault(int.Parse(nth.Groups[2].Value))
                    ?? throw new InvalidOperationException("no " + key + " on the screen");
                if (!(hit is VisualElement v) || !Taps.Tap(v)) throw new InvalidOperationException("\"" + key + "\" does nothing when tapped");
                return;
            }
            // several elements with this name or text (a label and a list row's): the one that takes a tap or input
            var e = PageNamed(key, VisibleElements().ToList()) ?? Topmost(VisibleElements().Where(x => (x.StyleId == key || TextOf(x) == key) && (TakesTap(x) || x is InputView)).ToList()) ?? Find(key);
            if (e is Span span)
            {
                var taps = span.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                if (taps.Count > 0) { foreach (var t in taps) t.SendTapped(span.Parent?.Parent as View); return; }
                e = span.Parent?.Parent;
            }
            if (e is VisualElement ve && (e is Entry || e is Editor)) { ve.Focus(); return; }
            if (e is MenuItem mi) { mi.Activate(); return; }
            if (!(e is VisualElement target) || !Taps.Tap(target)) throw new InvalidOperationException("\"" + key + "\" does nothing when tapped");
        }

        /// <summary>The AMap of the visible element named key, when its renderer shows a map view; else null.</summary>
        Com.Amap.Api.Maps.AMap MapOf(string key)
        {
            var e = VisibleElements().FirstOrDefault(x => x.StyleId == key) as VisualElement;
            var views = new List<Android.Views.View>();
            if (e != null && Renderers.Of(e) is Xamarin.Forms.Platform.Android.IVisualElementRenderer r) views.Add(r.View);
            for (int i = 0; i < views.Count; i++)
            {
                if (views[i] is Com.Amap.Api.Maps.TextureMapView mv) return mv.Map;
                if (views[i] is Android.Views.ViewGroup g) for (int c = 0; c < g.ChildCount; c++) views.Add(g.GetChildAt(c));
            }
            return null;
        }

        /// <summary>The first of these, unless a popup laid over it (a later child of the same AbsoluteLayout, at least as big) holds another.</summary>
        static Element Topmost(List<Element> matches)
        {
            var top = matches.FirstOrDefault();
            foreach (var m in matches.Skip(1))
            {
                View upper = OverlayOf(m), lower = OverlayOf(top);
                if (upper != null && lower != null && upper != lower && upper.Parent == lower.Parent && Covers(AbsoluteLayout.GetLayoutBounds(upper), AbsoluteLayout.GetLayoutBounds(lower))
                    && ((AbsoluteLayout)upper.Parent).Children.IndexOf(upper) > ((AbsoluteLayout)lower.Parent).Children.IndexOf(lower)) top = m;
            }
            return top;
        }

        static bool Covers(Rectangle upper, Rectangle lower) => upper.X == lower.X && upper.Y == lower.Y && upper.Width >= lower.Width && upper.Height >= lower.Height;

        static View OverlayOf(Element e)
        {
            for (; e != null && !(e.Parent is AbsoluteLayout); e = e.Parent) { }
            return e as View;
        }

        static string ImageOf(Element e) => (e is Image img ? img.Source : (e as ImageButton)?.Source)?.ToString();

        static bool TakesTap(Element e)
        {
            for (; e != null && !(e is Page); e = e.Parent)
                if (e is Button || e is ImageButton || e is View v && v.GestureRecognizers.Any(g => g is TapGestureRecognizer || g is ClickGestureRecognizer)) return true;
            return false;
        }

        void Toggle(string key)
        {
            switch (FindToggle(key))
            {
                // a disabled switch or check box lets the touch through to a tap gesture around it, as on Android
                case VisualElement v when (v is Switch || v is CheckBox) && !v.IsEnabled:
                    if (!(v.Parent is VisualElement around) || !Taps.Tap(around)) throw new InvalidOperationException("\"" + key + "\" is disabled");
                    break;
                case CheckBox c: c.IsChecked = !c.IsChecked; break;
                case Switch s: s.IsToggled = !s.IsToggled; break;
                default: throw new InvalidOperationException("\"" + key + "\" is not a check box or switch");
            }
        }

        /// <summary>"LIST N [K]": the (K-th, from 0) switch or check box in row N of list LIST; else the element named or showing key.</summary>
        Element FindToggle(string key)
        {
            var parts = key.Split(' ');
            if ((parts.Length == 2 || parts.Length == 3) && int.TryParse(parts[1], out var n) && Find(parts[0]) is ItemsViewBase list)
            {
                var row = list.Rows.FirstOrDefault(r => !r.IsHeader && r.Index == n) ?? throw new InvalidOperationException("no row " + n);
                int k = parts.Length == 3 ? int.Parse(parts[2]) : 0;
                return Walk(row.Content).Where(e => e is Switch || e is CheckBox).ElementAtOrDefault(k) ?? throw new InvalidOperationException("no switch " + k + " in row " + n);
            }
            return Find(key);
        }

        void Type(string key, string text)
        {
            var e = Find(key);
            if (!(e is InputView input)) throw new InvalidOperationException("\"" + key + "\" takes no text");
            input.Focus();
            // The whole text replaces what the field held in one assignment, so TextChanged fires
            // once, unlike typing on a real keyboard, which adds one character at a time and
            // raises TextChanged for each.
            input.Text = text;
        }

        void Choose(string key, string value)
        {
            switch (Find(key))
            {
                case Picker p: p.SelectedIndex = int.Parse(value); break;
                case DatePicker d: d.Date = DateTime.Parse(value, CultureInfo.InvariantCulture); break;
                case TimePicker t: t.Time = TimeSpan.Parse(value, CultureInfo.InvariantCulture); break;
                // a slider dragged to the value and let go
                case Slider sl: sl.Value = double.Parse(value, CultureInfo.InvariantCulture); sl.SendDragCompleted(); break;
                // a time picker drawn by its renderer (AgriIot.Views.CustomTimePicker): the picked time goes to ReciveTime
                case View v when v.GetType().GetProperty("ReciveTime") is PropertyInfo rt && rt.PropertyType == typeof(TimeSpan):
                    rt.SetValue(v, TimeSpan.Parse(value, CultureInfo.InvariantCulture)); break;
                default: throw new InvalidOperationException("\"" + key + "\" is not a picker");
            }
        }

        IEnumerable<Element> VisibleElements()
        {
            var page = CurrentPage;
            if (page == null) yield break;
            var title = NavigationPage.GetTitleView(page);
            if (title != null) foreach (var e in Walk(title)) yield return e;
            foreach (var e in Walk(page)) yield return e;
        }

        static IEnumerable<Element> Walk(Element e)
        {
            if (e is VisualElement ve && !ve.IsVisible) yield break;
            yield return e;
            foreach (var c in e.LogicalChildren)
            {
                if (c is Page || c is ToolbarItem) continue;
                foreach (var d in Walk(c)) yield return d;
            }
        }

        static string TextOf(Element e)
        {
            switch (e)
            {
                case Label l: return l.FormattedText != null ? l.FormattedText.ToString() : l.Text;
                case Span s: return s.Text;
                case Button b: return b.Text;
                case InputView i: return i.Text;
                case MenuItem m: return m.Text;
                case TextCell t: return t.Text;
                default: return null;
            }
        }

        /// <summary>The screen as text: the page, its elements in tree order, list rows, tabs, alerts and toasts.</summary>
        public string Screen()
        {
            string result = null;
            UiThread.Invoke(() => result = Render());
            return result;
        }

        string Render()
        {
            var sb = new StringBuilder();
            var page = CurrentPage;
            if (page == null) return "(no app)\n";
            Renderers.Realise(page);   // views added since the page appeared get their renderers too
            sb.Append("== ").Append(page.GetType().Name);
            if (!string.IsNullOrEmpty(page.Title)) sb.Append(" \"").Append(page.Title).Append('"');
            sb.AppendLine();
            var tabs = Tabs;
            if (tabs != null)
            {
                sb.Append("TABS");
                for (int i = 0; i < tabs.Children.Count; i++)
                {
                    var c = tabs.Children[i];
                    sb.Append(" [").Append(i).Append("] ").Append(c.Title ?? c.GetType().Name);
                    var badge = BadgeOf(c);
                    if (!string.IsNullOrEmpty(badge)) sb.Append(" (").Append(badge).Append(')');
                    if (c == tabs.CurrentPage) sb.Append('*');
                }
                sb.AppendLine();
            }
            foreach (var t in page.ToolbarItems) sb.Append("ToolbarItem \"").Append(t.Text).AppendLine("\"");
            var title = NavigationPage.GetTitleView(page);
            if (title != null) Print(sb, title, 0);
            Print(sb, page, 0);
            lock (Android.Widget.Toast.Shown)
            {
                var toasts = Android.Widget.Toast.Shown;
                for (int i = Math.Min(m_toastsShown, toasts.Count); i < toasts.Count; i++) sb.Append("TOAST ").AppendLine(toasts[i]);
                m_toastsShown = toasts.Count;
            }
            foreach (var a in OpenAlerts)
            {
                sb.Append(a.IsPrompt ? "PROMPT " : "ALERT ").Append(a.Title).Append(": ").Append(a.Message);
                if (a.IsPrompt) sb.Append(" \"").Append(a.Input).Append('"');
                sb.Append(" [").Append(string.Join("|", a.Choices)).AppendLine("]");
            }
            return sb.ToString();
        }

        static string BadgeOf(Page p)
        {
            var t = System.Type.GetType("Plugin.Badge.Abstractions.TabBadge, Plugin.Badge.Abstractions");
            var m = t?.GetMethod("GetBadgeText", BindingFlags.Public | BindingFlags.Static);
            return m?.Invoke(null, new object[] { p }) as string;
        }

        void Print(StringBuilder sb, Element e, int depth)
        {
            if (e is VisualElement ve && !ve.IsVisible) return;
            if (e is ItemsViewBase list) { PrintList(sb, list, depth); return; }
            var children = e.LogicalChildren.Where(c => !(c is Page) && !(c is ToolbarItem) && !(c is GestureRecognizer)).ToList();
            bool leaf = children.Count == 0 || e is Label || e is Button;
            bool tappable = e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
            if (!(e is Page) && (leaf || e.StyleId != null || tappable))
            {
                var line = Describe(e) ?? (tappable ? e.GetType().Name : null);
                if (line != null) sb.Append(' ', depth * 2).Append(line).Append(tappable ? " (tap)" : "").AppendLine();
            }
            // what the element's renderer shows in its native view (map markers and polygons, chart series, web page)
            if (e is VisualElement rv && Renderers.Of(rv) is Xamarin.Forms.Platform.Android.IVisualElementRenderer r)
                foreach (var native in r.View.ScreenLines()) sb.Append(' ', depth * 2 + 2).AppendLine(native);
            // a Microcharts chart view (SkiaSharp draws it, no renderer): its chart's entries, as a native chart's series
            if (e is Microcharts.Forms.ChartView cv && cv.Chart != null)
            {
                var values = (cv.Chart.Entries ?? Enumerable.Empty<Microcharts.ChartEntry>()).Select(x => x.Value.ToString("0.##", CultureInfo.InvariantCulture)).ToList();
                sb.Append(' ', depth * 2 + 2).Append("Series \"").Append(cv.Chart.GetType().Name).Append("\" (").Append(values.Count).Append(" points) ")
                    .AppendLine(string.Join(" ", values.Count > 12 ? values.Take(6).Concat(new[] { "..." }).Concat(values.Skip(values.Count - 6)) : values));
            }
            if (e is Label) return;
            foreach (var c in children) Print(sb, c, depth);
        }

        void PrintList(StringBuilder sb, ItemsViewBase list, int depth)
        {
            sb.Append(' ', depth * 2).Append(list.GetType().Name);
            if (list.StyleId != null) sb.Append(' ').Append(list.StyleId);
            sb.Append(" (").Append(list.Rows.Count(r => !r.IsHeader)).AppendLine(" rows)");
            foreach (var row in list.Rows)
            {
                var texts = row.Content == null ? new List<string>() : Texts(row.Content).ToList();
                if (row.IsHeader) sb.Append(' ', depth * 2 + 2).Append("-- ").AppendLine(string.Join(" | ", texts));
                else sb.Append(' ', depth * 2 + 2).Append('[').Append(row.Index).Append("] ").AppendLine(string.Join(" | ", texts));
            }
        }

        static IEnumerable<string> Texts(Element e)
        {
            if (e is VisualElement ve && !ve.IsVisible) yield break;
            if (e is ItemsViewBase) yield break;
            var t = ValueOf(e);
            if (!string.IsNullOrEmpty(t)) { yield return t; if (e is Label) yield break; }
            foreach (var c in e.LogicalChildren)
                foreach (var s in Texts(c)) yield return s;
        }

        static string ValueOf(Element e)
        {
            switch (e)
            {
                case Label l: return TextOf(l);
                case Button b: return b.Text;
                case Entry en: return en.IsPassword && !string.IsNullOrEmpty(en.Text) ? new string('*', en.Text.Length) : en.Text;
                case InputView i: return i.Text;
                case CheckBox c: return c.IsChecked ? "[x]" : "[ ]";
                case Switch s: return s.IsToggled ? "on" : "off";
                case Picker p: return p.SelectedIndex >= 0 && p.SelectedIndex < p.DisplayItems().Count ? p.DisplayItems()[p.SelectedIndex] : p.Title;
                case DatePicker d: return d.Date.ToString(string.IsNullOrEmpty(d.Format) ? "d" : d.Format, CultureInfo.InvariantCulture);
                case TimePicker t: return DateTime.Today.Add(t.Time).ToString(string.IsNullOrEmpty(t.Format) ? "t" : t.Format, CultureInfo.InvariantCulture);
                case Slider s: return s.Value.ToString(CultureInfo.InvariantCulture);
                case ProgressBar pb: return pb.Progress.ToString("P0", CultureInfo.InvariantCulture);
                case ActivityIndicator a: return a.IsRunning ? "running" : null;
                case TextCell tc: return string.IsNullOrEmpty(tc.Detail) ? tc.Text : tc.Text + " / " + tc.Detail;
                case Image img: return null;
                case WebView w: return w.Source?.ToString();
                case FormsVideoLibrary.VideoPlayer vp: return vp.Source?.ToString();
                default:
                    if (e.GetType().Assembly != typeof(Element).Assembly && e is View)
                    {
                        // a custom view drawn by a renderer: what it holds
                        var values = e.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                            .Where(p => p.PropertyType == typeof(string) && p.GetIndexParameters().Length == 0 && p.CanRead)
                            .Select(p => p.GetValue(e) as string).Where(s => !string.IsNullOrEmpty(s));
                        var joined = string.Join(" ", values);
                        return joined.Length > 0 ? joined : null;
                    }
                    return null;
            }
        }

        string Describe(Element e)
        {
            var value = ValueOf(e);
            if (e is Entry en && string.IsNullOrEmpty(en.Text)) value = "";
            if (e is Image img) value = img.Source?.ToString();
            if (e is ImageButton ibt) value = ibt.Source?.ToString();
            if (value == null && e.StyleId == null && !(e is Layout) && !(e is BoxView)) value = null;
            if (value == null && e.StyleId == null) return e is Image || e is BoxView || e is Frame || e is Layout || e is ContentView ? null : e.GetType().Name;
            var sb = new StringBuilder(e.GetType().Name);
            if (e.StyleId != null) sb.Append(' ').Append(e.StyleId);
            if (value != null) sb.Append(" \"").Append(value).Append('"');
            if (e is InputView iv && string.IsNullOrEmpty(iv.Text) && !string.IsNullOrEmpty(iv.Placeholder)) sb.Append(" (").Append(iv.Placeholder).Append(')');
            if (e is VisualElement v && !v.IsEnabled) sb.Append(" (disabled)");
            return sb.ToString();
        }
    }
}
