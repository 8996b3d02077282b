/*
 * Builds the row layouts for the pump-house settings list in code, and picks a per-device row
 * template by item type and numeric TypeId. Two static factories return DataTemplates. Each
 * template builds a fresh four-column Grid inside a ViewCell, with labels bound by property name
 * to each row's BindingContext. DeviceControlDataTemplateSelector holds the template properties
 * that the page sets. For each list item, it checks the item's runtime type first and then its
 * TypeId. Anything it does not match falls back to NormalDataTemplate.
 */
using AgriIot.DataLogic;
using Microsoft.AspNetCore.SignalR.Client;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page
{
    public partial class BengFangSetingPage : ContentPage
    {
        //报警设置列表项
        private static DataTemplate CreateAlarmSetItemTemplate()
        {
            // The factory lambda runs once for each cell the list creates, so every row gets its
            // own Grid and views rather than sharing one instance.
            return new DataTemplate(() =>
            {
                var grid = new Grid { Padding = new Thickness(10, 0) };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                // The two star columns split whatever width is left after the fixed 140 and 10
                // units. For example, on a 400-unit-wide row minus 20 units of padding, each star
                // column gets (380 - 150) / 2 = 115.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(140) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });

                var nameLabel = new Label { TextColor = Color.Black };
                // "Name" and "UpdateTime" are looked up by name on the bound item at runtime, so
                // the row's item type must expose properties with exactly these names or the
                // labels stay empty.
                nameLabel.SetBinding(Label.TextProperty, "Name");
                // No column is set here, so the label stays in the default column 0.
                grid.Children.Add(nameLabel);

                var alarmImage = new Image
                {
                    Source = "alarm_set.png",
                    HorizontalOptions = LayoutOptions.Center,
                    Scale = 0.65
                };
                Grid.SetColumn(alarmImage, 1);
                grid.Children.Add(alarmImage);

                var timeLabel = new Label { HorizontalTextAlignment = TextAlignment.End };
                Grid.SetColumn(timeLabel, 2);
                timeLabel.SetBinding(Label.TextProperty, "UpdateTime");
                grid.Children.Add(timeLabel);

                var arrowImage = new Image
                {
                    Source = "arrow_right.png",
                    Aspect = Aspect.AspectFit,
                    Scale = 1.2
                };
                Grid.SetColumn(arrowImage, 3);
                grid.Children.Add(arrowImage);

                // The list needs a Cell rather than a bare View, so the Grid is wrapped in a
                // ViewCell.
                return new ViewCell { View = grid };
            });
        }

        //数值显示列表项
        private static DataTemplate CreateValueItemTemplate()
        {
            // This uses the same column widths as the alarm template, so value rows and alarm rows
            // line up. The 10-unit column 3 is left empty here.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Padding = new Thickness(10, 0),
                    VerticalOptions = LayoutOptions.Center
                };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(140) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });

                var nameLabel = new Label { TextColor = Color.Black };
                nameLabel.SetBinding(Label.TextProperty, "Name");
                grid.Children.Add(nameLabel);

                var valueLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.FromHex("#23AC38"),
                    HorizontalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(valueLabel, 1);
                // "Value" is bound as text in green bold, between the name and the update time.
                valueLabel.SetBinding(Label.TextProperty, "Value");
                grid.Children.Add(valueLabel);

                var timeLabel = new Label { HorizontalTextAlignment = TextAlignment.End };
                Grid.SetColumn(timeLabel, 2);
                timeLabel.SetBinding(Label.TextProperty, "UpdateTime");
                grid.Children.Add(timeLabel);

                return new ViewCell { View = grid };
            });
        }
    }
    /// <summary>
    /// Each property is assigned a template from outside this class. If a property is never set, a
    /// match on it returns null.
    /// </summary>
    public class DeviceControlDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate NormalDataTemplate { get; set; }//通用的样式
        public DataTemplate ShuangKongDCDataTemplate { get; set; }//有输出点
        public DataTemplate ShuangKongDDFDataTemplate { get; set; }//10键电灌方控制
        public DataTemplate DiancifaDataTemplate { get; set; }//电磁阀
        public DataTemplate WuXianDDFDataTemplate { get; set; }//无线电灌方
        public DataTemplate ShuiBiaoCGQDataTemplate { get; set; }//水表采集器
        public DataTemplate DampYePHYaliDataTemplate { get; set; }//土壤湿度PH
        public DataTemplate RainFallDataTemplate { get; set; }//雨量监测
        public DataTemplate DampYaliFankuiDataTemplate { get; set; }//土壤湿度压力反馈
        public DataTemplate SoilNPKTempDampSoilDataTemplate { get; set; }//土壤温、湿、NPK
        public DataTemplate FourTempDampDataTemplate { get; set; }//四温对比Box
        public DataTemplate SixTempDampDataTemplate { get; set; }//六温对比Box

        /// <summary>
        /// The type checks run in this order, and the first type that matches decides the result.
        /// So if one of these item types derives from another one listed later, the earlier branch
        /// wins. A type match whose TypeId is not listed does not try the later branches. It goes
        /// straight to the fallback at the end.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            try
            {
                if (item is ThreeDeviceTypeList)
                {
                    // The preceding is check guarantees that the as-cast yields a non-null value
                    // here.
                    switch ((item as ThreeDeviceTypeList).TypeId)
                    {
                        case 18:
                            return WuXianDDFDataTemplate;
                        case 21:
                            return ShuangKongDDFDataTemplate;
                        // TypeIds 4 and 31 share one template. The same TypeId can map to
                        // different templates under other item types, because each switch only
                        // applies inside its own type branch.
                        case 4:
                        case 31:
                            return SoilNPKTempDampSoilDataTemplate;
                    }

                }
                else if (item is TwoKZDeviceTypeList)
                {
                    // For a TwoKZDeviceTypeList, only these four TypeIds get a dedicated template.
                    // Any other TypeId falls through to NormalDataTemplate.
                    switch ((item as TwoKZDeviceTypeList).TypeId)
                    {
                        case 9:
                        case 17:
                        case 37:
                        case 38:
                            return ShuangKongDCDataTemplate;
                    }
                }
                else if (item is OneDeviceTypeList)
                {
                    switch ((item as OneDeviceTypeList).TypeId)
                    {
                        case 1:
                        case 5:
                        case 14:
                        case 15:
                        case 23:
                            return ShuiBiaoCGQDataTemplate;
                    }
                }
                else if (item is DeviceTypeModel)
                {
                    // Within a DeviceTypeModel, three groups of TypeIds map to three different
                    // templates.
                    switch ((item as DeviceTypeModel).TypeId)
                    {
                        case 6:
                        case 8:
                        case 43:
                        case 44:
                            return DiancifaDataTemplate;
                        case 3:
                        case 7:
                        case 24:
                        case 26:
                            return DampYePHYaliDataTemplate;
                        case 13:
                            return RainFallDataTemplate;
                    }
                }
                else if (item is ControlDeviceTypeList)
                {
                    switch ((item as ControlDeviceTypeList).TypeId)
                    {
                        case 22:
                        case 36:
                            return DampYaliFankuiDataTemplate;
                    }
                }
                else if (item is FourDeviceTypeList)
                {
                    switch ((item as FourDeviceTypeList).TypeId)
                    {
                        case 10:
                        case 25:
                            return FourTempDampDataTemplate;
                    }
                }
                else if (item is ManyDeviceDateList)
                {
                    // This class is checked last, so an item reaches this branch only if none of
                    // the earlier type checks matched it.
                    switch ((item as ManyDeviceDateList).TypeId)
                    {
                        case 33:
                            return SixTempDampDataTemplate;
                    }
                }
            }
            catch
            {
            }

            // This line is reached for unknown item types, unlisted TypeIds, and any exception
            // raised above, since the empty catch lets control continue here.
            return NormalDataTemplate;
        }
    }
}
