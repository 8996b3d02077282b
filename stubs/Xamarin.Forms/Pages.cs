// Stand-in for Xamarin.Forms: pages, navigation, alerts and the Application.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.Forms
{
    /// <summary>
    /// Imitates Xamarin.Forms pages and navigation in memory: pushes and pops change plain lists at
    /// once and finish before returning, without animation, and appearing and disappearing are
    /// raised by hand through SendStart, SendAppearing and the stack operations. Alerts, action
    /// sheets and prompts show nothing. Each one is queued in Internals.Alerts.Open, and its task
    /// finishes only when something calls Alert.Choose on it.
    /// </summary>
    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }
        IReadOnlyList<Page> ModalStack { get; }
        Task PushAsync(Page page);
        Task PushAsync(Page page, bool animated);
        Task<Page> PopAsync();
        Task<Page> PopAsync(bool animated);
        Task PopToRootAsync();
        Task PopToRootAsync(bool animated);
        Task PushModalAsync(Page page);
        Task PushModalAsync(Page page, bool animated);
        Task<Page> PopModalAsync();
        Task<Page> PopModalAsync(bool animated);
        void InsertPageBefore(Page page, Page before);
        void RemovePage(Page page);
    }

    public class ToolbarItem : MenuItem
    {
        public ToolbarItem() { }
        public ToolbarItem(string name, string icon, Action activated, ToolbarItemOrder order = ToolbarItemOrder.Default, int priority = 0)
        { Text = name; IconImageSource = icon; Clicked += (s, e) => activated(); Order = order; Priority = priority; }
        public ToolbarItemOrder Order { get; set; }
        public int Priority { get; set; }
    }

    public class MenuItem : Element
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(MenuItem), null);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(MenuItem), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(MenuItem), null);
        public static readonly BindableProperty IconImageSourceProperty = BindableProperty.Create(nameof(IconImageSource), typeof(ImageSource), typeof(MenuItem), null);
        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
        public ICommand Command { get { return (ICommand)GetValue(CommandProperty); } set { SetValue(CommandProperty, value); } }
        public object CommandParameter { get { return GetValue(CommandParameterProperty); } set { SetValue(CommandParameterProperty, value); } }
        public ImageSource IconImageSource { get { return (ImageSource)GetValue(IconImageSourceProperty); } set { SetValue(IconImageSourceProperty, value); } }
        public FileImageSource Icon { get { return IconImageSource as FileImageSource; } set { IconImageSource = value; } }
        public bool IsDestructive { get; set; }
        public bool IsEnabled { get; set; } = true;
        public event EventHandler Clicked;
        public void Activate()
        {
            var cmd = Command;
            if (cmd != null && cmd.CanExecute(CommandParameter)) cmd.Execute(CommandParameter);
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    public class Page : VisualElement
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page), null);
        public static readonly BindableProperty IconImageSourceProperty = BindableProperty.Create(nameof(IconImageSource), typeof(ImageSource), typeof(Page), null);
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(Page), false);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Page), default(Thickness));
        public static readonly BindableProperty BackgroundImageSourceProperty = BindableProperty.Create(nameof(BackgroundImageSource), typeof(ImageSource), typeof(Page), null);
        public string Title { get { return (string)GetValue(TitleProperty); } set { SetValue(TitleProperty, value); } }
        public ImageSource IconImageSource { get { return (ImageSource)GetValue(IconImageSourceProperty); } set { SetValue(IconImageSourceProperty, value); } }
        public FileImageSource Icon { get { return IconImageSource as FileImageSource; } set { IconImageSource = value; } }
        public bool IsBusy { get { return (bool)GetValue(IsBusyProperty); } set { SetValue(IsBusyProperty, value); } }
        public Thickness Padding { get { return (Thickness)GetValue(PaddingProperty); } set { SetValue(PaddingProperty, value); } }
        public ImageSource BackgroundImageSource { get { return (ImageSource)GetValue(BackgroundImageSourceProperty); } set { SetValue(BackgroundImageSourceProperty, value); } }
        public string BackgroundImage { get; set; }
        public IList<ToolbarItem> ToolbarItems { get; }
        public event EventHandler Appearing;
        public event EventHandler Disappearing;
        public event EventHandler LayoutChanged;
        internal bool HasAppeared;

        public Page()
        {
            ToolbarItems = new AttachingList<ToolbarItem>(t => AddLogical(t), t => RemoveLogical(t));
        }

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }
        protected virtual bool OnBackButtonPressed() => false;
        protected virtual void LayoutChildren(double x, double y, double width, double height) { }
        protected override void OnSizeAllocated(double width, double height) { base.OnSizeAllocated(width, height); LayoutChanged?.Invoke(this, EventArgs.Empty); }

        /// <summary>The page is now on the screen.</summary>
        public virtual void SendAppearing()
        {
            if (HasAppeared) return;
            HasAppeared = true;
            // Unlike Xamarin.Forms, a page that has no width yet is laid out here at 360 by 640,
            // and Internals.Renderers.Realise is called for it before OnAppearing runs.
            if (Width <= 0) Layout(new Rectangle(0, 0, 360, 640));
            Internals.Renderers.Realise(this);
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The page has left the screen.</summary>
        public virtual void SendDisappearing()
        {
            if (!HasAppeared) return;
            HasAppeared = false;
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The hardware back button: true when the page handled it.</summary>
        public bool SendBackButtonPressed() => OnBackButtonPressed();

        /// <summary>
        /// Nothing is displayed here, unlike Xamarin.Forms, which shows a platform dialog. The
        /// alert is only added to Internals.Alerts.Open, and the returned task stays pending until
        /// Alert.Choose is called on it.
        /// </summary>
        public Task DisplayAlert(string title, string message, string cancel) => Internals.Alerts.Show(this, title, message, null, cancel, null);
        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
            => Internals.Alerts.Show(this, title, message, accept, cancel, null).ContinueWith(t => t.Result == accept, TaskScheduler.Default);
        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
        {
            var all = new List<string>();
            if (destruction != null) all.Add(destruction);
            if (buttons != null) all.AddRange(buttons);
            return Internals.Alerts.Show(this, title, null, null, cancel, all.ToArray());
        }
        /// <summary>
        /// This stub ignores placeholder, maxLength and keyboard. Xamarin.Forms applies them to the
        /// prompt's entry field.
        /// </summary>
        public Task<string> DisplayPromptAsync(string title, string message, string accept = "OK", string cancel = "Cancel",
            string placeholder = null, int maxLength = -1, Keyboard keyboard = null, string initialValue = "")
            => Internals.Alerts.Prompt(this, title, message, accept, cancel, initialValue);
    }

    [ContentProperty("Content")]
    public class ContentPage : TemplatedPage
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage), null,
            propertyChanged: (b, o, n) => { var p = (ContentPage)b; if (o is View ov) p.RemoveLogical(ov); if (n is View nv) p.AddLogical(nv); });
        public View Content { get { return (View)GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }
    }

    public class TemplatedPage : Page
    {
        public ControlTemplate ControlTemplate { get; set; }
    }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Page page) { Page = page; }
        public Page Page { get; }
    }

    public class NavigationPage : Page
    {
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty HasBackButtonProperty = BindableProperty.CreateAttached("HasBackButton", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty TitleViewProperty = BindableProperty.CreateAttached("TitleView", typeof(View), typeof(NavigationPage), null,
            propertyChanged: (b, o, n) => { if (b is Element e && n is View v) { v.Parent = e; SetInheritedBindingContext(v, e.BindingContext); e.BindingContextChanged += (s, a) => SetInheritedBindingContext(v, e.BindingContext); } });
        public static readonly BindableProperty BackButtonTitleProperty = BindableProperty.CreateAttached("BackButtonTitle", typeof(string), typeof(NavigationPage), null);
        public static readonly BindableProperty IconColorProperty = BindableProperty.CreateAttached("IconColor", typeof(Color), typeof(NavigationPage), Color.Default);
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create(nameof(BarBackgroundColor), typeof(Color), typeof(NavigationPage), Color.Default);
        public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create(nameof(BarTextColor), typeof(Color), typeof(NavigationPage), Color.Default);

        public static bool GetHasNavigationBar(BindableObject page) => (bool)page.GetValue(HasNavigationBarProperty);
        public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);
        public static bool GetHasBackButton(Page page) => (bool)page.GetValue(HasBackButtonProperty);
        public static void SetHasBackButton(Page page, bool value) => page.SetValue(HasBackButtonProperty, value);
        public static View GetTitleView(BindableObject b) => (View)b.GetValue(TitleViewProperty);
        public static void SetTitleView(BindableObject b, View v) => b.SetValue(TitleViewProperty, v);
        public static string GetBackButtonTitle(BindableObject b) => (string)b.GetValue(BackButtonTitleProperty);
        public static void SetBackButtonTitle(BindableObject b, string v) => b.SetValue(BackButtonTitleProperty, v);
        public static void SetIconColor(BindableObject b, Color c) => b.SetValue(IconColorProperty, c);

        public Color BarBackgroundColor { get { return (Color)GetValue(BarBackgroundColorProperty); } set { SetValue(BarBackgroundColorProperty, value); } }
        public Color BarTextColor { get { return (Color)GetValue(BarTextColorProperty); } set { SetValue(BarTextColorProperty, value); } }
        public object BarBackground { get; set; }

        readonly List<Page> m_stack = new List<Page>();
        internal readonly INavigation NavigationProxy;
        public event EventHandler<NavigationEventArgs> Pushed;
        public event EventHandler<NavigationEventArgs> Popped;
        public event EventHandler<NavigationEventArgs> PoppedToRoot;

        public NavigationPage() { NavigationProxy = new StackNavigation(this); }
        public NavigationPage(Page root) : this() { Push(root); }

        public Page CurrentPage => m_stack.LastOrDefault();
        public Page RootPage => m_stack.FirstOrDefault();
        public IReadOnlyList<Page> Stack => m_stack;
        public int StackDepth => m_stack.Count;

        void Push(Page page)
        {
            m_stack.Add(page);
            AddLogical(page);
        }

        public override void SendAppearing()
        {
            if (HasAppeared) return;
            base.SendAppearing();
            CurrentPage?.SendAppearing();
        }

        public override void SendDisappearing()
        {
            if (!HasAppeared) return;
            CurrentPage?.SendDisappearing();
            base.SendDisappearing();
        }

        public Task PushAsync(Page page) => PushAsync(page, true);
        /// <summary>
        /// animated is ignored here, and the push is finished before the task is returned, whereas
        /// Xamarin.Forms completes the task after the platform transition.
        /// </summary>
        public Task PushAsync(Page page, bool animated)
        {
            var old = CurrentPage;
            Push(page);
            if (HasAppeared) { old?.SendDisappearing(); page.SendAppearing(); }
            Pushed?.Invoke(this, new NavigationEventArgs(page));
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync() => PopAsync(true);
        public Task<Page> PopAsync(bool animated)
        {
            if (m_stack.Count <= 1) return Task.FromResult<Page>(null);
            var page = CurrentPage;
            m_stack.RemoveAt(m_stack.Count - 1);
            if (HasAppeared) page.SendDisappearing();
            RemoveLogical(page);
            if (HasAppeared) CurrentPage.SendAppearing();
            Popped?.Invoke(this, new NavigationEventArgs(page));
            return Task.FromResult(page);
        }

        public Task PopToRootAsync() => PopToRootAsync(true);
        public async Task PopToRootAsync(bool animated)
        {
            if (m_stack.Count <= 1) return;
            var top = CurrentPage;
            if (HasAppeared) top.SendDisappearing();
            while (m_stack.Count > 1)
            {
                var p = m_stack[m_stack.Count - 1];
                m_stack.RemoveAt(m_stack.Count - 1);
                RemoveLogical(p);
            }
            if (HasAppeared) CurrentPage.SendAppearing();
            PoppedToRoot?.Invoke(this, new NavigationEventArgs(CurrentPage));
            await Task.CompletedTask;
        }

        internal void InsertPageBefore(Page page, Page before)
        {
            int i = m_stack.IndexOf(before);
            if (i < 0) throw new ArgumentException("before must be in the stack");
            m_stack.Insert(i, page);
            AddLogical(page);
        }

        internal void RemovePage(Page page)
        {
            if (page == CurrentPage) { PopAsync(); return; }
            if (m_stack.Remove(page)) RemoveLogical(page);
        }

        /// <summary>The hardware back button: the current page may handle it, else the stack pops.</summary>
        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage != null && CurrentPage.SendBackButtonPressed()) return true;
            if (m_stack.Count > 1) { PopAsync(); return true; }
            return false;
        }

        sealed class StackNavigation : INavigation
        {
            readonly NavigationPage m_nav;
            public StackNavigation(NavigationPage nav) { m_nav = nav; }
            public IReadOnlyList<Page> NavigationStack => m_nav.m_stack;
            public IReadOnlyList<Page> ModalStack => Application.ModalPages;
            public Task PushAsync(Page page) => m_nav.PushAsync(page);
            public Task PushAsync(Page page, bool animated) => m_nav.PushAsync(page, animated);
            public Task<Page> PopAsync() => m_nav.PopAsync();
            public Task<Page> PopAsync(bool animated) => m_nav.PopAsync(animated);
            public Task PopToRootAsync() => m_nav.PopToRootAsync();
            public Task PopToRootAsync(bool animated) => m_nav.PopToRootAsync(animated);
            public Task PushModalAsync(Page page) => Application.PushModal(page);
            public Task PushModalAsync(Page page, bool animated) => Application.PushModal(page);
            public Task<Page> PopModalAsync() => Application.PopModal();
            public Task<Page> PopModalAsync(bool animated) => Application.PopModal();
            public void InsertPageBefore(Page page, Page before) => m_nav.InsertPageBefore(page, before);
            public void RemovePage(Page page) => m_nav.RemovePage(page);
        }
    }

    public abstract class MultiPage<T> : Page where T : Page
    {
        T m_current;
        public IList<T> Children { get; }
        public event EventHandler CurrentPageChanged;
        public event EventHandler PagesChanged;
        public System.Collections.IEnumerable ItemsSource { get; set; }
        public DataTemplate ItemTemplate { get; set; }
        public object SelectedItem { get; set; }

        protected MultiPage()
        {
            Children = new AttachingList<T>(c => { AddLogical(c); if (m_current == null) m_current = c; PagesChanged?.Invoke(this, EventArgs.Empty); },
                c => { RemoveLogical(c); PagesChanged?.Invoke(this, EventArgs.Empty); });
        }

        public T CurrentPage
        {
            get { return m_current; }
            set
            {
                if (m_current == value) return;
                var old = m_current;
                m_current = value;
                if (HasAppeared) { old?.SendDisappearing(); value?.SendAppearing(); }
                OnCurrentPageChanged();
                OnPropertyChanged(nameof(CurrentPage));
            }
        }

        protected virtual void OnCurrentPageChanged() => CurrentPageChanged?.Invoke(this, EventArgs.Empty);

        public override void SendAppearing()
        {
            if (HasAppeared) return;
            base.SendAppearing();
            CurrentPage?.SendAppearing();
        }

        public override void SendDisappearing()
        {
            if (!HasAppeared) return;
            CurrentPage?.SendDisappearing();
            base.SendDisappearing();
        }
    }

    [ContentProperty("Children")]
    public class TabbedPage : MultiPage<Page>
    {
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create(nameof(BarBackgroundColor), typeof(Color), typeof(TabbedPage), Color.Default);
        public Color BarBackgroundColor { get { return (Color)GetValue(BarBackgroundColorProperty); } set { SetValue(BarBackgroundColorProperty, value); } }
        public Color BarTextColor { get; set; }
        public Color SelectedTabColor { get; set; }
        public Color UnselectedTabColor { get; set; }
    }

    public class CarouselPage : MultiPage<ContentPage> { }

    public class FlyoutPage : Page
    {
        public Page Flyout { get; set; }
        public Page Detail { get; set; }
        public bool IsPresented { get; set; }
    }

    public class Application : Element
    {
        static Application s_current;
        static readonly List<Page> s_modal = new List<Page>();
        Page m_mainPage;
        bool m_started;
        readonly Dictionary<string, object> m_properties = new Dictionary<string, object>();

        public Application() { if (s_current == null) s_current = this; }

        public static Application Current { get { return s_current; } set { s_current = value; } }
        public static void SetCurrentApplication(Application app) { s_current = app; }

        internal static IReadOnlyList<Page> ModalPages => s_modal;
        public IDictionary<string, object> Properties => m_properties;
        /// <summary>
        /// Nothing is saved in this stub: the task is already complete and Properties lives only in
        /// memory. Xamarin.Forms writes Properties to the device's storage.
        /// </summary>
        public Task SavePropertiesAsync() => Task.CompletedTask;
        public event EventHandler<Page> PageShown;

        public Page MainPage
        {
            get { return m_mainPage; }
            set
            {
                var old = m_mainPage;
                if (old == value) return;
                m_mainPage = value;
                if (old != null) { RemoveLogical(old); if (m_started) old.SendDisappearing(); }
                if (value != null) { AddLogical(value); if (m_started) value.SendAppearing(); }
                OnPropertyChanged(nameof(MainPage));
            }
        }

        /// <summary>The phone has started the app: OnStart, then the main page appears.</summary>
        public void SendStart()
        {
            if (m_started) return;
            m_started = true;
            OnStart();
            m_mainPage?.SendAppearing();
        }

        public void SendSleep() => OnSleep();
        public void SendResume() => OnResume();

        protected virtual void OnStart() { }
        protected virtual void OnSleep() { }
        protected virtual void OnResume() { }

        /// <summary>The page on top of the screen: the last modal page, else the main page.</summary>
        public Page TopPage => s_modal.Count > 0 ? s_modal[s_modal.Count - 1] : m_mainPage;

        internal static Task PushModal(Page page)
        {
            var app = s_current;
            var under = app?.TopPage;
            s_modal.Add(page);
            app?.AddLogical(page);
            under?.SendDisappearing();
            page.SendAppearing();
            return Task.CompletedTask;
        }

        internal static Task<Page> PopModal()
        {
            if (s_modal.Count == 0) return Task.FromResult<Page>(null);
            var page = s_modal[s_modal.Count - 1];
            s_modal.RemoveAt(s_modal.Count - 1);
            page.SendDisappearing();
            s_current?.RemoveLogical(page);
            s_current?.TopPage?.SendAppearing();
            return Task.FromResult(page);
        }

        /// <summary>
        /// Here every element gets a modal-only navigation that ignores e: PushAsync opens a modal
        /// page, PopToRootAsync does nothing, and InsertPageBefore and RemovePage are ignored. On
        /// Android, Xamarin.Forms throws for PushAsync outside a NavigationPage.
        /// </summary>
        internal static INavigation NavigationFor(Element e) => new ModalNavigation();

        sealed class ModalNavigation : INavigation
        {
            public IReadOnlyList<Page> NavigationStack => new List<Page>();
            public IReadOnlyList<Page> ModalStack => s_modal;
            public Task PushAsync(Page page) => PushModal(page);
            public Task PushAsync(Page page, bool animated) => PushModal(page);
            public Task<Page> PopAsync() => PopModal();
            public Task<Page> PopAsync(bool animated) => PopModal();
            public Task PopToRootAsync() => Task.CompletedTask;
            public Task PopToRootAsync(bool animated) => Task.CompletedTask;
            public Task PushModalAsync(Page page) => PushModal(page);
            public Task PushModalAsync(Page page, bool animated) => PushModal(page);
            public Task<Page> PopModalAsync() => PopModal();
            public Task<Page> PopModalAsync(bool animated) => PopModal();
            public void InsertPageBefore(Page page, Page before) { }
            public void RemovePage(Page page) { }
        }
    }
}

namespace Xamarin.Forms.Internals
{
    /// <summary>An alert, action sheet or prompt that waits on the phone for the user's answer.</summary>
    public sealed class Alert
    {
        public Page Page { get; internal set; }
        public string Title { get; internal set; }
        public string Message { get; internal set; }
        public string Accept { get; internal set; }
        public string Cancel { get; internal set; }
        public string[] Buttons { get; internal set; }
        public bool IsPrompt { get; internal set; }
        public string Input { get; set; }
        internal TaskCompletionSource<string> Answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);

        public IEnumerable<string> Choices
        {
            get
            {
                if (Buttons != null) foreach (var b in Buttons) yield return b;
                if (Accept != null) yield return Accept;
                if (Cancel != null) yield return Cancel;
            }
        }

        /// <summary>The user pressed one of the alert's buttons.</summary>
        public void Choose(string button)
        {
            lock (Alerts.Open) Alerts.Open.Remove(this);
            System.Threading.Interlocked.Decrement(ref UiThread.WaitingForUser);
            if (IsPrompt) Answer.TrySetResult(button == Accept ? (Input ?? "") : null);
            else Answer.TrySetResult(button);
        }
    }

    public static class Alerts
    {
        public static readonly List<Alert> Open = new List<Alert>();

        internal static Task<string> Show(Page page, string title, string message, string accept, string cancel, string[] buttons)
        {
            var a = new Alert { Page = page, Title = title, Message = message, Accept = accept, Cancel = cancel, Buttons = buttons };
            System.Threading.Interlocked.Increment(ref UiThread.WaitingForUser);
            lock (Open) Open.Add(a);
            return a.Answer.Task;
        }

        internal static Task<string> Prompt(Page page, string title, string message, string accept, string cancel, string initial)
        {
            var a = new Alert { Page = page, Title = title, Message = message, Accept = accept, Cancel = cancel, IsPrompt = true, Input = initial };
            System.Threading.Interlocked.Increment(ref UiThread.WaitingForUser);
            lock (Open) Open.Add(a);
            return a.Answer.Task;
        }
    }
}
