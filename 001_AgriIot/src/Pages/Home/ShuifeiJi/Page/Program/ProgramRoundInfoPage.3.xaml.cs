/*
 * Builds one device-list row in code and supplies a template selector for the time-span list. The
 * row is a two-row grid: a check box fills a fixed 40-unit first column across both rows, the
 * bound DeviceName and DeviceCode labels stack in the second column, and the bound Name label is
 * centred across both rows in the third. The selector returns NormalTemplate for TimeSpanModel
 * items and AddTemplate for any other item.
 */
using AgriIot.Pages.Home.ShuifeiJi.Command.ProgramRoundInfoCommand;
using AgriIot.Pages.Home.ShuifeiJi.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Program
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class ProgramRoundInfoPage : ContentPage
    {

        /// <summary>
        ///     设备列表单元格模板
        /// </summary>
        private sealed partial class ys
        {
            /// <summary>
            /// Each call builds a fresh ViewCell with its own controls. The bindings resolve
            /// against whatever BindingContext the list gives that cell.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var cell = new ViewCell();

                var grid = new Grid
                {
                    ColumnSpacing = 0d,
                    RowSpacing = 0d
                };
                // The two star rows share the cell height equally, so each label line gets half.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                // Only the first column is fixed at 40 units. The two star columns split the
                // remaining width evenly, so a 400-unit-wide cell gives 180 units to each.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                // IsChecked is set here and never bound, so every new cell starts unchecked
                // whatever its item holds.
                var checkBox = new CheckBox
                {
                    IsChecked = false,
                    Scale = Device.RuntimePlatform == Device.iOS ? 1.2d : 1d,
                    Color = Color.FromHex("#32AC38")
                };
                Grid.SetRow(checkBox, 0);
                Grid.SetColumn(checkBox, 0);
                Grid.SetRowSpan(checkBox, 2);
                // Every cell's check box attaches to this same handler on root, so the event's
                // sender is what tells one row from another.
                checkBox.CheckedChanged += root.Point_CheckBox_CheckedChanged;
                grid.Children.Add(checkBox);

                var deviceNameLabel = new Label
                {
                    FontSize = 14d,
                    TextColor = Color.Black,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(deviceNameLabel, 0);
                Grid.SetColumn(deviceNameLabel, 1);
                // The binding path is looked up by name on the row's BindingContext. If the
                // property is missing, the label is left empty and no error is thrown.
                deviceNameLabel.SetBinding(Label.TextProperty, new Binding("DeviceName"));
                grid.Children.Add(deviceNameLabel);

                var deviceCodeLabel = new Label
                {
                    FontSize = 14d,
                    TextColor = Color.Black,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(deviceCodeLabel, 1);
                Grid.SetColumn(deviceCodeLabel, 1);
                deviceCodeLabel.SetBinding(Label.TextProperty, new Binding("DeviceCode"));
                grid.Children.Add(deviceCodeLabel);

                var nameLabel = new Label
                {
                    FontSize = 14d,
                    TextColor = Color.Black,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 2);
                // This label spans both rows and is centred, so Name sits level with the middle of
                // the two-line left column.
                Grid.SetRowSpan(nameLabel, 2);
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                grid.Children.Add(nameLabel);

                cell.View = grid;
                return cell;
            }
        }

    }


    #region TemplateSelector


    /// <summary>
    ///     时间段列表模板管理类
    /// </summary>
    public class ProgramSetDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        ///     时间段数据的模板
        /// </summary>
        public DataTemplate NormalTemplate { get; set; }


        /// <summary>
        ///     增加时间段时的模板
        /// </summary>
        public DataTemplate AddTemplate { get; set; }

        /// <summary>
        ///     根据不同的数据返回不同的模板，用于设置实现不同的样式
        /// </summary>
        /// <param name="item">传入的时间段数据</param>
        /// <param name="container">容器</param>
        /// <returns>返回具体的样式模板</returns>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {

            // The type test is all that decides the template. Any item that is not a
            // TimeSpanModel, null included, falls through to AddTemplate.
            if (item is TimeSpanModel)

            {

                return NormalTemplate;

            }

            return AddTemplate;
        }
    }

    #endregion TemplateSelector

}
