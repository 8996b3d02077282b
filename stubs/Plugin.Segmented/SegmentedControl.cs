// Stands in for Plugin.Segmented.Control.SegmentedControl: a row of text segments, one of them selected;
// choosing another segment raises OnSegmentSelected with its index. The segments are given as ItemsSource (texts)
// or as SegmentedControlOption children.
using System.Collections.Generic;
using Plugin.Segmented.Event;
using Xamarin.Forms;

namespace Plugin.Segmented.Control
{
    [ContentProperty(nameof(Children))]
    public class SegmentedControl : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource),
            typeof(IEnumerable<string>), typeof(SegmentedControl));

        public static readonly BindableProperty SelectedSegmentProperty = BindableProperty.Create(nameof(SelectedSegment),
            typeof(int), typeof(SegmentedControl), 0, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((SegmentedControl)bindable).OnSegmentSelected?.Invoke(bindable,
                new SegmentSelectEventArgs { NewValue = (int)newValue }));

        public event global::System.EventHandler<SegmentSelectEventArgs> OnSegmentSelected;

        public SegmentedControl()
        {
            Children = new AttachingList<SegmentedControlOption>(o => AddLogical(o), o => RemoveLogical(o));
        }

        public IList<SegmentedControlOption> Children { get; }

        public IEnumerable<string> ItemsSource
        {
            get => (IEnumerable<string>)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public int SelectedSegment
        {
            get => (int)GetValue(SelectedSegmentProperty);
            set => SetValue(SelectedSegmentProperty, value);
        }

        /// <summary>
        /// These are plain properties here, while the plugin's colours are bindable properties, so
        /// a binding or style setter cannot target them in this stub.
        /// </summary>
        public Color SelectedTextColor { get; set; }
        public Color SelectionIndicatorColor { get; set; }
    }

    /// <summary>One segment of a SegmentedControl: its text.</summary>
    public class SegmentedControlOption : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(SegmentedControlOption));

        /// <summary>A touch on the segment selects it.</summary>
        public SegmentedControlOption()
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) =>
            {
                if (Parent is SegmentedControl control)
                    control.SelectedSegment = control.Children.IndexOf(this);
            };
            GestureRecognizers.Add(tap);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
    }
}
