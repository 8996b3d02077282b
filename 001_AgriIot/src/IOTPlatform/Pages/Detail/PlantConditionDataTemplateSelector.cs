/*
 * Picks the Xamarin.Forms template for each bound item from substrings of a PointDataModel's Name,
 * and before returning it writes display fields (BooleanLamp text, ValueColor, Image) onto that
 * same item. The checks run in a fixed order, so the first matching keyword group wins. For
 * example, a Name containing "上虫仓" hits the first group before the later "虫仓号" check is reached.
 * Items that are not PointDataModel, and names that match nothing, fall back to NormalTemplate.
 */
using AgriIot.DataLogic;
using System;
using Xamarin.Forms;

namespace IOTPlatform.Pages.Home
{
    public class PlantConditionDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// These three templates are assigned from outside, usually in XAML. Any that is left unset
        /// makes the selector return null for the items routed to it.
        /// </summary>
        public DataTemplate NormalTemplate { get; set; }//正常显示的数据

        public DataTemplate BoolLampTemplate { get; set; }//布尔灯显示的数据

        public DataTemplate NonUnitTemplate { get; set; }//无单位值的显示数据

        /// <summary>
        /// Called per item. It mutates the model as a side effect, so the display text reflects the
        /// Value at the moment the template is selected.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            //判断数据选择什么控件显示
            if (item is PointDataModel types)
            {
                // Name must not be null here. Keywords in this group map any Value to a two-state
                // on/off display.
                if (types.Name.Contains("加热") || types.Name.Contains("补光灯") || types.Name.Contains("诱虫灯") || types.Name.Contains("屏幕电源") || types.Name.Contains("振动") || types.Name.Contains("上虫仓") || types.Name.Contains("下虫仓"))
                {
                    // Only exactly 1 counts as on. For example, 0, 2 or -1 all fall to the off
                    // text and the gray colour.
                    if (Convert.ToInt32(types.Value) == 1)
                    {
                        types.BooleanLamp = "开启";
                        types.ValueColor = Color.FromHex("#23ac38");
                    }
                    else
                    {
                        types.BooleanLamp = "关闭";
                        types.ValueColor = Color.Gray;
                    }
                    return BoolLampTemplate;
                }
                else if (types.Name.Contains("运行模式"))
                {
                    // Values 0 through 4 have their own labels. Every other value, including
                    // negatives, shares the default label.
                    switch (Convert.ToInt32(types.Value))
                    {
                        case 0:
                            types.BooleanLamp = "休眠";
                            break;
                        case 1:
                            types.BooleanLamp = "时控";
                            break;
                        case 2:
                            types.BooleanLamp = "手动";
                            break;
                        case 3:
                            types.BooleanLamp = "雨控";
                            break;
                        case 4:
                            types.BooleanLamp = "清虫";
                            break;
                        default:
                            types.BooleanLamp = "光控";
                            break;
                    }
                    // Only the mode branch sets an Image. The other branches leave whatever Image
                    // the model already holds.
                    types.Image = "cq_yunxingmoshi.png";
                    return BoolLampTemplate;
                }
                else if (types.Name.Contains("当前电机"))
                {
                    // This is the same pattern as the mode switch: 0 to 4 are named, and anything
                    // else falls to the default label.
                    switch (Convert.ToInt32(types.Value))
                    {
                        case 0:
                            types.BooleanLamp = "上虫仓";
                            break;
                        case 1:
                            types.BooleanLamp = "下虫仓";
                            break;
                        case 2:
                            types.BooleanLamp = "传送带";
                            break;
                        case 3:
                            types.BooleanLamp = "旋转仓";
                            break;
                        case 4:
                            types.BooleanLamp = "清理仓";
                            break;
                        default:
                            types.BooleanLamp = "雨仓";
                            break;
                    }
                    return BoolLampTemplate;
                }
                else if (types.Name.Contains("传送带"))
                {
                    // Only 0 and 1 are fixed positions. For example, a Value of 5 shows the
                    // default state.
                    switch (Convert.ToInt32(types.Value))
                    {
                        case 0:
                            types.BooleanLamp = "接虫位置";
                            break;
                        case 1:
                            types.BooleanLamp = "拍照位置";
                            break;
                        default:
                            types.BooleanLamp = "转动中";
                            break;
                    }
                    return BoolLampTemplate;
                }
                else if (types.Name.Contains("电机方向"))
                {
                    // 0 and 1 are explicit. Any other value is shown with the default direction
                    // label.
                    switch (Convert.ToInt32(types.Value))
                    {
                        case 0:
                            types.BooleanLamp = "未开启";
                            break;
                        case 1:
                            types.BooleanLamp = "正转";
                            break;
                        default:
                            types.BooleanLamp = "反转";
                            break;
                    }
                    return BoolLampTemplate;
                }
                else if (types.Name.Contains("虫仓号"))
                {
                    // This branch sets no BooleanLamp text, so the raw value is shown through the
                    // unit-less template.
                    return NonUnitTemplate;
                }
                else
                {
                    return NormalTemplate;
                }
            }
            else
            {
                // A null item also reaches this branch, because the type pattern above does not
                // match null.
                return NormalTemplate;
            }
        }
    }
}
