/*
 * Draws a round card. The constructor builds a fixed circle of four centered labels bound to Name,
 * PointName, FullValue and UpdateTime. Setting TabPageView makes that object the circle's binding
 * context, so the labels resolve those paths against it.
 */
using Xamarin.Forms;

namespace IOTPlatform.Pages.Home
{
    /// <summary>
    /// 圆形设备卡片: TabPageView 为列表中的一台设备, 圆内显示设备名称、点位名称、值和更新时间
    /// </summary>
    public class CircleControl : ContentView
    {
        /// <summary>
        /// The change callback hands the new value to Content, which is the Frame built in the
        /// constructor. Assigning null leaves the labels with no source.
        /// </summary>
        public static readonly BindableProperty TabPageViewProperty = BindableProperty.Create(nameof(TabPageView),
            typeof(object), typeof(CircleControl), null, propertyChanged: (bindable, oldValue, newValue) =>
            {
                ((CircleControl)bindable).Content.BindingContext = newValue;
            });

        public object TabPageView
        {
            get => GetValue(TabPageViewProperty);
            set => SetValue(TabPageViewProperty, value);
        }

        public CircleControl()
        {
            var stack = new StackLayout { Spacing = 0, VerticalOptions = LayoutOptions.Center };
            foreach (var path in new[] { "Name", "PointName", "FullValue", "UpdateTime" })
            {
                var label = new Label { FontSize = 12, HorizontalTextAlignment = TextAlignment.Center };
                label.SetBinding(Label.TextProperty, path);
                stack.Children.Add(label);
            }
            // The corner radius of 43 is half the 86 width and height, which turns the frame into
            // a circle.
            Content = new Frame
            {
                WidthRequest = 86,
                HeightRequest = 86,
                CornerRadius = 43,
                Padding = 0,
                BorderColor = Color.FromHex("#23AC38"),
                Content = stack
            };
        }
    }
}
