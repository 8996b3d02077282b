// Stands in for Plugin.Segmented.Control.SegmentedControl: a row of text segments, one of them selected;
// choosing another segment raises OnSegmentSelected with its index.
using System.Collections.Generic;
using Plugin.Segmented.Event;
using Xamarin.Forms;

namespace Plugin.Segmented.Control
{
    public class SegmentedControl : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource),
            typeof(IEnumerable<string>), typeof(SegmentedControl));

        public static readonly BindableProperty SelectedSegmentProperty = BindableProperty.Create(nameof(SelectedSegment),
            typeof(int), typeof(SegmentedControl), 0, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((SegmentedControl)bindable).OnSegmentSelected?.Invoke(bindable,
                new SegmentSelectEventArgs { NewValue = (int)newValue }));

        public event global::System.EventHandler<SegmentSelectEventArgs> OnSegmentSelected;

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
    }
}
