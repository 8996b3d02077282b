// Stand-in for Xamarin.Forms: data templates, cells, ListView, CollectionView and CarouselView.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public class DataTemplate : ElementTemplate
    {
        public DataTemplate() { }
        public DataTemplate(Type type) : base(() => Activator.CreateInstance(type)) { }
        public DataTemplate(Func<object> loadTemplate) : base(loadTemplate) { }
        public IDictionary<BindableProperty, BindingBase> Bindings { get; } = new Dictionary<BindableProperty, BindingBase>();
        public IDictionary<BindableProperty, object> Values { get; } = new Dictionary<BindableProperty, object>();
        public void SetBinding(BindableProperty property, BindingBase binding) => Bindings[property] = binding;
        public void SetValue(BindableProperty property, object value) => Values[property] = value;

        public override object CreateContent()
        {
            var o = base.CreateContent();
            if (o is BindableObject b)
            {
                foreach (var kv in Values) b.SetValue(kv.Key, kv.Value);
                foreach (var kv in Bindings) b.SetBinding(kv.Key, kv.Value);
            }
            return o;
        }
    }

    public class ElementTemplate
    {
        internal Func<object> LoadTemplate;
        public ElementTemplate() { }
        public ElementTemplate(Func<object> loadTemplate) { LoadTemplate = loadTemplate; }
        public virtual object CreateContent() => LoadTemplate?.Invoke();
    }

    public abstract class DataTemplateSelector : DataTemplate
    {
        protected abstract DataTemplate OnSelectTemplate(object item, BindableObject container);
        public DataTemplate SelectTemplate(object item, BindableObject container)
        {
            var t = OnSelectTemplate(item, container);
            while (t is DataTemplateSelector s) t = s.SelectTemplate(item, container);
            return t;
        }
        public override object CreateContent() => throw new NotSupportedException("a DataTemplateSelector makes no content itself");
    }

    public abstract class Cell : Element
    {
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(Cell), true);
        public bool IsEnabled { get { return (bool)GetValue(IsEnabledProperty); } set { SetValue(IsEnabledProperty, value); } }
        public double Height { get; set; } = -1;
        public IList<MenuItem> ContextActions { get; }
        public event EventHandler Tapped;
        public event EventHandler Appearing;
        public event EventHandler Disappearing;
        protected Cell() { ContextActions = new AttachingList<MenuItem>(m => AddLogical(m), m => RemoveLogical(m)); }
        protected virtual void OnTapped() => Tapped?.Invoke(this, EventArgs.Empty);
        protected virtual void OnAppearing() => Appearing?.Invoke(this, EventArgs.Empty);
        protected virtual void OnDisappearing() => Disappearing?.Invoke(this, EventArgs.Empty);
        public void SendTapped() => OnTapped();
        public void SendAppearing() => OnAppearing();
        /// <summary>
        /// ForceUpdateSize has an empty body in this stub. In Xamarin.Forms it asks the owning
        /// ListView to measure the cell again, so a row whose content changed can take a new
        /// height.
        /// </summary>
        public void ForceUpdateSize() { }
    }

    [ContentProperty("View")]
    public class ViewCell : Cell
    {
        View m_view;
        public View View
        {
            get { return m_view; }
            set { if (m_view != null) RemoveLogical(m_view); m_view = value; if (value != null) AddLogical(value); }
        }
    }

    public class TextCell : Cell
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(TextCell), null);
        public static readonly BindableProperty DetailProperty = BindableProperty.Create(nameof(Detail), typeof(string), typeof(TextCell), null);
        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
        public string Detail { get { return (string)GetValue(DetailProperty); } set { SetValue(DetailProperty, value); } }
        public Color TextColor { get; set; }
        public Color DetailColor { get; set; }
        public ICommand Command { get; set; }
        public object CommandParameter { get; set; }
    }

    public class ImageCell : TextCell
    {
        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(ImageCell), null);
        public ImageSource ImageSource { get { return (ImageSource)GetValue(ImageSourceProperty); } set { SetValue(ImageSourceProperty, value); } }
    }

    public class SwitchCell : Cell
    {
        public static readonly BindableProperty OnProperty = BindableProperty.Create(nameof(On), typeof(bool), typeof(SwitchCell), false, BindingMode.TwoWay);
        public bool On { get { return (bool)GetValue(OnProperty); } set { SetValue(OnProperty, value); } }
        public string Text { get; set; }
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object group, object item, int itemIndex) { Group = group; Item = item; ItemIndex = itemIndex; }
        public object Group { get; }
        public object Item { get; }
        public int ItemIndex { get; }
    }

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public SelectedItemChangedEventArgs(object selectedItem, int selectedItemIndex) { SelectedItem = selectedItem; SelectedItemIndex = selectedItemIndex; }
        public object SelectedItem { get; }
        public int SelectedItemIndex { get; }
    }

    public class ItemVisibilityEventArgs : EventArgs
    {
        public ItemVisibilityEventArgs(object item, int index) { Item = item; ItemIndex = index; }
        public object Item { get; }
        public int ItemIndex { get; }
    }

    /// <summary>One realised row of a list: its item, its group and the view or cell made for it.</summary>
    public sealed class ListRow
    {
        public object Item;
        public object Group;
        public bool IsHeader;
        public Element Content;
        public int Index;
    }

    /// <summary>What ListView, CollectionView and CarouselView share: items, templates and the rows made from them.</summary>
    public abstract class ItemsViewBase : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsViewBase), null,
            propertyChanged: (b, o, n) => ((ItemsViewBase)b).OnSourceChanged(o as IEnumerable, n as IEnumerable));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsViewBase), null,
            propertyChanged: (b, o, n) => ((ItemsViewBase)b).Realize());
        public static readonly BindableProperty GroupHeaderTemplateProperty = BindableProperty.Create(nameof(GroupHeaderTemplate), typeof(DataTemplate), typeof(ItemsViewBase), null,
            propertyChanged: (b, o, n) => ((ItemsViewBase)b).Realize());

        public IEnumerable ItemsSource { get { return (IEnumerable)GetValue(ItemsSourceProperty); } set { SetValue(ItemsSourceProperty, value); } }
        public DataTemplate ItemTemplate { get { return (DataTemplate)GetValue(ItemTemplateProperty); } set { SetValue(ItemTemplateProperty, value); } }
        public DataTemplate GroupHeaderTemplate { get { return (DataTemplate)GetValue(GroupHeaderTemplateProperty); } set { SetValue(GroupHeaderTemplateProperty, value); } }
        public object Header { get; set; }
        public object Footer { get; set; }
        public DataTemplate HeaderTemplate { get; set; }
        public DataTemplate FooterTemplate { get; set; }

        readonly List<ListRow> m_rows = new List<ListRow>();
        readonly List<INotifyCollectionChanged> m_watched = new List<INotifyCollectionChanged>();
        bool m_pending;

        /// <summary>The realised rows, in order (group headers included).</summary>
        public IReadOnlyList<ListRow> Rows => m_rows;

        protected abstract bool Grouped { get; }

        void OnSourceChanged(IEnumerable oldSource, IEnumerable newSource) => Realize();

        /// <summary>
        /// Any change to a watched collection, even a single add, leads to a full rebuild of every
        /// row on the next UI-thread run. Xamarin.Forms instead applies the change to the affected
        /// rows alone.
        /// </summary>
        void OnCollectionChanged(object s, NotifyCollectionChangedEventArgs e)
        {
            if (m_pending) return;
            m_pending = true;
            Internals.UiThread.Run(() => { m_pending = false; Realize(); });
        }

        /// <summary>
        /// Each call throws away and rebuilds the views for every item in the source, and
        /// ListView's OnRealized then raises ItemAppearing for all item rows at once. Xamarin.Forms
        /// makes and reports cells as they scroll into view.
        /// </summary>
        protected void Realize()
        {
            foreach (var w in m_watched) w.CollectionChanged -= OnCollectionChanged;
            m_watched.Clear();
            foreach (var r in m_rows) if (r.Content != null) RemoveLogical(r.Content);
            m_rows.Clear();
            var source = ItemsSource;
            if (source == null) { OnRealized(); return; }
            if (source is INotifyCollectionChanged ncc) { ncc.CollectionChanged += OnCollectionChanged; m_watched.Add(ncc); }
            int index = 0;
            foreach (var item in source.Cast<object>().ToList())
            {
                if (Grouped && item is IEnumerable group && !(item is string))
                {
                    if (group is INotifyCollectionChanged g) { g.CollectionChanged += OnCollectionChanged; m_watched.Add(g); }
                    m_rows.Add(new ListRow { Item = item, Group = item, IsHeader = true, Content = Make(GroupHeaderTemplate, item, true), Index = -1 });
                    foreach (var sub in group.Cast<object>().ToList())
                        m_rows.Add(new ListRow { Item = sub, Group = item, Content = Make(ItemTemplate, sub, false), Index = index++ });
                }
                else m_rows.Add(new ListRow { Item = item, Content = Make(ItemTemplate, item, false), Index = index++ });
            }
            OnRealized();
        }

        protected virtual void OnRealized() { }

        Element Make(DataTemplate template, object item, bool header)
        {
            if (template is DataTemplateSelector sel) template = sel.SelectTemplate(item, this);
            Element content = template?.CreateContent() as Element;
            if (content == null)
            {
                if (header && !(this is ListView)) return null;
                content = DefaultContent(item, header);
            }
            if (content == null) return null;
            AddLogical(content);
            content.BindingContext = item;
            if (content is Cell c) c.SendAppearing();
            return content;
        }

        protected virtual Element DefaultContent(object item, bool header) => new Label { Text = item?.ToString() };

        /// <summary>The user taps row n (counting item rows only, from 0).</summary>
        public abstract void TapRow(int n);

        protected ListRow ItemRow(int n) => m_rows.FirstOrDefault(r => !r.IsHeader && r.Index == n);
    }

    public class ListView : ItemsViewBase
    {
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ListView), null, BindingMode.OneWayToSource,
            propertyChanged: (b, o, n) => ((ListView)b).OnSelectedItemChanged(n));
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(ListView), false, BindingMode.TwoWay);
        public static readonly BindableProperty RefreshCommandProperty = BindableProperty.Create(nameof(RefreshCommand), typeof(ICommand), typeof(ListView), null);
        public static readonly BindableProperty IsGroupingEnabledProperty = BindableProperty.Create(nameof(IsGroupingEnabled), typeof(bool), typeof(ListView), false,
            propertyChanged: (b, o, n) => ((ListView)b).Realize());
        public static readonly BindableProperty HasUnevenRowsProperty = BindableProperty.Create(nameof(HasUnevenRows), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty RowHeightProperty = BindableProperty.Create(nameof(RowHeight), typeof(int), typeof(ListView), -1);
        public static readonly BindableProperty IsPullToRefreshEnabledProperty = BindableProperty.Create(nameof(IsPullToRefreshEnabled), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty SeparatorColorProperty = BindableProperty.Create(nameof(SeparatorColor), typeof(Color), typeof(ListView), Color.Default);

        public ListView() { }
        public ListView([Parameter("CachingStrategy")] ListViewCachingStrategy cachingStrategy) { CachingStrategy = cachingStrategy; }

        public object SelectedItem { get { return GetValue(SelectedItemProperty); } set { SetValue(SelectedItemProperty, value); } }
        public bool IsRefreshing { get { return (bool)GetValue(IsRefreshingProperty); } set { SetValue(IsRefreshingProperty, value); } }
        public ICommand RefreshCommand { get { return (ICommand)GetValue(RefreshCommandProperty); } set { SetValue(RefreshCommandProperty, value); } }
        public bool IsGroupingEnabled { get { return (bool)GetValue(IsGroupingEnabledProperty); } set { SetValue(IsGroupingEnabledProperty, value); } }
        public bool HasUnevenRows { get { return (bool)GetValue(HasUnevenRowsProperty); } set { SetValue(HasUnevenRowsProperty, value); } }
        public int RowHeight { get { return (int)GetValue(RowHeightProperty); } set { SetValue(RowHeightProperty, value); } }
        public bool IsPullToRefreshEnabled { get { return (bool)GetValue(IsPullToRefreshEnabledProperty); } set { SetValue(IsPullToRefreshEnabledProperty, value); } }
        public Color SeparatorColor { get { return (Color)GetValue(SeparatorColorProperty); } set { SetValue(SeparatorColorProperty, value); } }
        public SeparatorVisibility SeparatorVisibility { get; set; }
        public ListViewSelectionMode SelectionMode { get; set; } = ListViewSelectionMode.Single;
        public ListViewCachingStrategy CachingStrategy { get; }
        public BindingBase GroupDisplayBinding { get; set; }
        public BindingBase GroupShortNameBinding { get; set; }
        public Color RefreshControlColor { get; set; }
        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get; set; }
        public bool IsRefreshAllowed { get; set; } = true;

        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;
        public event EventHandler Refreshing;
        public event EventHandler<ItemVisibilityEventArgs> ItemAppearing;
        public event EventHandler<ItemVisibilityEventArgs> ItemDisappearing;
        public event EventHandler<ScrolledEventArgs> Scrolled;

        protected override bool Grouped => IsGroupingEnabled;

        protected override Element DefaultContent(object item, bool header) => new TextCell { Text = header ? GroupText(item) : item?.ToString() };

        string GroupText(object group)
        {
            if (GroupDisplayBinding is Binding b && Internals.PropertyPath.TryGet(group, b.Path, out var v)) return v?.ToString();
            return group?.ToString();
        }

        protected override void OnRealized()
        {
            foreach (var r in Rows) if (!r.IsHeader) ItemAppearing?.Invoke(this, new ItemVisibilityEventArgs(r.Item, r.Index));
        }

        void OnSelectedItemChanged(object item)
        {
            int index = -1;
            foreach (var r in Rows) if (!r.IsHeader && Equals(r.Item, item)) { index = r.Index; break; }
            ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs(item, index));
        }

        public override void TapRow(int n)
        {
            var row = ItemRow(n);
            if (row == null) throw new ArgumentOutOfRangeException(nameof(n), "no row " + n);
            (row.Content as Cell)?.SendTapped();
            if (SelectionMode != ListViewSelectionMode.None)
            {
                if (Equals(SelectedItem, row.Item)) OnSelectedItemChanged(row.Item);
                else SelectedItem = row.Item;
            }
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(row.Group, row.Item, row.Index));
        }

        /// <summary>The user pulls the list down.</summary>
        public void SendRefreshing()
        {
            if (!IsPullToRefreshEnabled) return;
            IsRefreshing = true;
            var cmd = RefreshCommand;
            if (cmd != null && cmd.CanExecute(null)) cmd.Execute(null);
            Refreshing?.Invoke(this, EventArgs.Empty);
        }

        public void BeginRefresh() => SendRefreshing();
        public void EndRefresh() => IsRefreshing = false;
        /// <summary>
        /// Both ScrollTo overloads have empty bodies, and Scrolled is never raised in this stub.
        /// Xamarin.Forms scrolls the list to bring the item to the given position.
        /// </summary>
        public void ScrollTo(object item, ScrollToPosition position, bool animated) { }
        public void ScrollTo(object item, object group, ScrollToPosition position, bool animated) { }
    }

    public enum ListViewSelectionMode { None, Single }

    public interface IItemsLayout { }

    public class ItemsLayout : BindableObject, IItemsLayout
    {
        protected ItemsLayout(ItemsLayoutOrientation orientation) { Orientation = orientation; }
        public ItemsLayoutOrientation Orientation { get; }
        public SnapPointsAlignment SnapPointsAlignment { get; set; }
        public SnapPointsType SnapPointsType { get; set; }
    }

    public enum SnapPointsAlignment { Start, Center, End }
    public enum SnapPointsType { None, Mandatory, MandatorySingle }

    public class LinearItemsLayout : ItemsLayout
    {
        public LinearItemsLayout(ItemsLayoutOrientation orientation) : base(orientation) { }
        public static readonly IItemsLayout Vertical = new LinearItemsLayout(ItemsLayoutOrientation.Vertical);
        public static readonly IItemsLayout Horizontal = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal);
        /// <summary>
        /// CarouselVertical and CarouselDefault keep SnapPointsType None and alignment Start in
        /// this stub. In Xamarin.Forms these two layouts snap one item at a time (MandatorySingle)
        /// with Center alignment.
        /// </summary>
        public static readonly IItemsLayout CarouselVertical = new LinearItemsLayout(ItemsLayoutOrientation.Vertical);
        public static readonly IItemsLayout CarouselDefault = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal);
        public double ItemSpacing { get; set; }
    }

    public class GridItemsLayout : ItemsLayout
    {
        public GridItemsLayout(ItemsLayoutOrientation orientation) : base(orientation) { }
        public GridItemsLayout(int span, ItemsLayoutOrientation orientation) : base(orientation) { Span = span; }
        public int Span { get; set; } = 1;
        public double VerticalItemSpacing { get; set; }
        public double HorizontalItemSpacing { get; set; }
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(IReadOnlyList<object> previous, IReadOnlyList<object> current) { PreviousSelection = previous; CurrentSelection = current; }
        public IReadOnlyList<object> PreviousSelection { get; }
        public IReadOnlyList<object> CurrentSelection { get; }
    }

    public class ItemsViewScrolledEventArgs : EventArgs
    {
        public double VerticalOffset { get; set; }
        public double VerticalDelta { get; set; }
        public int FirstVisibleItemIndex { get; set; }
        public int LastVisibleItemIndex { get; set; }
    }

    public abstract class ItemsView : ItemsViewBase
    {
        public static readonly BindableProperty EmptyViewProperty = BindableProperty.Create(nameof(EmptyView), typeof(object), typeof(ItemsView), null);
        /// <summary>
        /// EmptyView and EmptyViewTemplate are stored but never shown by this stub. Xamarin.Forms
        /// displays them when ItemsSource has no items.
        /// </summary>
        public object EmptyView { get { return GetValue(EmptyViewProperty); } set { SetValue(EmptyViewProperty, value); } }
        public DataTemplate EmptyViewTemplate { get; set; }
        public int RemainingItemsThreshold { get; set; } = -1;
        public ICommand RemainingItemsThresholdReachedCommand { get; set; }
        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get; set; }
        public ItemSizingStrategy ItemSizingStrategy { get; set; }
        public event EventHandler RemainingItemsThresholdReached;
        public event EventHandler<ItemsViewScrolledEventArgs> Scrolled;
        /// <summary>
        /// Both ScrollTo overloads have empty bodies, and Scrolled and
        /// RemainingItemsThresholdReached are never raised here. Xamarin.Forms scrolls the view and
        /// raises these events as the user scrolls.
        /// </summary>
        public void ScrollTo(object item, object group = null, ScrollToPosition position = ScrollToPosition.MakeVisible, bool animate = true) { }
        public void ScrollTo(int index, int groupIndex = -1, ScrollToPosition position = ScrollToPosition.MakeVisible, bool animate = true) { }
        protected override Element DefaultContent(object item, bool header) => header ? null : new Label { Text = item?.ToString() };
        protected override bool Grouped => false;
    }

    public class SelectableItemsView : ItemsView
    {
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SelectableItemsView), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SelectableItemsView)b).OnSelected(o, n));
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(SelectionMode), typeof(SelectableItemsView), SelectionMode.None);
        public static readonly BindableProperty SelectionChangedCommandProperty = BindableProperty.Create(nameof(SelectionChangedCommand), typeof(ICommand), typeof(SelectableItemsView), null);
        public static readonly BindableProperty SelectionChangedCommandParameterProperty = BindableProperty.Create(nameof(SelectionChangedCommandParameter), typeof(object), typeof(SelectableItemsView), null);
        public object SelectedItem { get { return GetValue(SelectedItemProperty); } set { SetValue(SelectedItemProperty, value); } }
        public SelectionMode SelectionMode { get { return (SelectionMode)GetValue(SelectionModeProperty); } set { SetValue(SelectionModeProperty, value); } }
        public ICommand SelectionChangedCommand { get { return (ICommand)GetValue(SelectionChangedCommandProperty); } set { SetValue(SelectionChangedCommandProperty, value); } }
        public object SelectionChangedCommandParameter { get { return GetValue(SelectionChangedCommandParameterProperty); } set { SetValue(SelectionChangedCommandParameterProperty, value); } }
        /// <summary>
        /// SelectedItems is a plain list in this stub, so adding to it or removing from it outside
        /// TapRow raises no SelectionChanged and runs no SelectionChangedCommand. In Xamarin.Forms,
        /// changes to the selection list raise SelectionChanged.
        /// </summary>
        public IList<object> SelectedItems { get; set; } = new List<object>();
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        void OnSelected(object old, object now)
        {
            var prev = old == null ? new List<object>() : new List<object> { old };
            var cur = now == null ? new List<object>() : new List<object> { now };
            var cmd = SelectionChangedCommand;
            if (cmd != null && cmd.CanExecute(SelectionChangedCommandParameter)) cmd.Execute(SelectionChangedCommandParameter);
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(prev, cur));
        }

        public override void TapRow(int n)
        {
            var row = ItemRow(n);
            if (row == null) throw new ArgumentOutOfRangeException(nameof(n), "no row " + n);
            if (SelectionMode == SelectionMode.Multiple)
            {
                var prev = new List<object>(SelectedItems);
                if (!SelectedItems.Remove(row.Item)) SelectedItems.Add(row.Item);
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(prev, new List<object>(SelectedItems)));
            }
            else if (SelectionMode == SelectionMode.Single) SelectedItem = row.Item;
            else if (row.Content is View v) Internals.Taps.Tap(v);
        }
    }

    public class StructuredItemsView : SelectableItemsView
    {
        public IItemsLayout ItemsLayout { get; set; } = LinearItemsLayout.Vertical;
    }

    public class GroupableItemsView : StructuredItemsView
    {
        public static readonly BindableProperty IsGroupedProperty = BindableProperty.Create(nameof(IsGrouped), typeof(bool), typeof(GroupableItemsView), false,
            propertyChanged: (b, o, n) => ((GroupableItemsView)b).Realize());
        public bool IsGrouped { get { return (bool)GetValue(IsGroupedProperty); } set { SetValue(IsGroupedProperty, value); } }
        public DataTemplate GroupFooterTemplate { get; set; }
        protected override bool Grouped => IsGrouped;
    }

    public class CollectionView : GroupableItemsView { }

    public class CarouselView : ItemsView
    {
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselView), 0, BindingMode.TwoWay);
        public static readonly BindableProperty CurrentItemProperty = BindableProperty.Create(nameof(CurrentItem), typeof(object), typeof(CarouselView), null, BindingMode.TwoWay);
        public int Position { get { return (int)GetValue(PositionProperty); } set { SetValue(PositionProperty, value); } }
        public object CurrentItem { get { return GetValue(CurrentItemProperty); } set { SetValue(CurrentItemProperty, value); } }
        public IItemsLayout ItemsLayout { get; set; } = LinearItemsLayout.CarouselDefault;
        public bool IsBounceEnabled { get; set; }
        public bool IsSwipeEnabled { get; set; } = true;
        public bool Loop { get; set; }
        public Thickness PeekAreaInsets { get; set; }
        public IndicatorView IndicatorView { get; set; }
        protected override bool Grouped => false;
        public override void TapRow(int n)
        {
            var row = ItemRow(n);
            if (row == null) throw new ArgumentOutOfRangeException(nameof(n), "no row " + n);
            Position = n; CurrentItem = row.Item;
            if (row.Content is View v) Internals.Taps.Tap(v);
        }
    }

    public class IndicatorView : View
    {
        public Color IndicatorColor { get; set; }
        public Color SelectedIndicatorColor { get; set; }
    }

    public class SwipeItem : MenuItem
    {
        public Color BackgroundColor { get; set; }
        public bool IsVisible { get; set; } = true;
        public event EventHandler<EventArgs> Invoked;
        public void SendInvoked() { Activate(); Invoked?.Invoke(this, EventArgs.Empty); }
    }

    public class SwipeItems : List<SwipeItem>
    {
        public SwipeMode Mode { get; set; }
    }

    [ContentProperty("Content")]
    public class SwipeView : ContentView
    {
        public SwipeItems LeftItems { get; set; } = new SwipeItems();
        public SwipeItems RightItems { get; set; } = new SwipeItems();
        public SwipeItems TopItems { get; set; } = new SwipeItems();
        public SwipeItems BottomItems { get; set; } = new SwipeItems();
        /// <summary>
        /// Close has an empty body in this stub. In Xamarin.Forms it closes any swipe items that
        /// are open.
        /// </summary>
        public void Close(bool animated = true) { }
    }
}

namespace Xamarin.Forms.Internals
{
    /// <summary>What a touch on a view does: a button's click, or the tap gestures of the view and the views around it.</summary>
    public static class Taps
    {
        public static bool Tap(VisualElement target)
        {
            // a view inside a disabled parent takes no touch
            for (Element e = target; e != null; e = e.Parent)
                if (e is VisualElement ve && !ve.IsEnabled) return false;
            for (Element e = target; e != null; e = e.Parent)
            {
                if (e is Button b) { b.SendClicked(); return true; }
                if (e is ImageButton ib) { ib.SendClicked(); return true; }
                if (e is View v)
                {
                    var taps = v.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                    var clicks = v.GestureRecognizers.OfType<ClickGestureRecognizer>().ToList();
                    if (taps.Count > 0 || clicks.Count > 0)
                    {
                        foreach (var t in taps) t.SendTapped(v);
                        foreach (var c in clicks) c.SendClicked(v);
                        return true;
                    }
                }
                if (e is Page) return false;
            }
            return false;
        }
    }
}
