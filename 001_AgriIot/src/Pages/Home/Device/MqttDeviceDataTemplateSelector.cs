/*
 * Chooses a display template for each list item: point data whose name contains any of three fixed
 * keywords gets BoolTemplate, and all other items, including non-PointDataModel ones, get
 * NormalTemplate.
 */
using AgriIot.DataLogic;
using Xamarin.Forms;

namespace AgriIot.Pages.Home.Device
{
    /// <summary>
    /// MQTT设备数据模板选择器
    /// </summary>
    public class MQTTDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate NormalTemplate { get; set; }
        public DataTemplate BoolTemplate { get; set; }


        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is PointDataModel pointData)
            {
                // Contains is an ordinal substring test, so a keyword appearing anywhere in the
                // name selects BoolTemplate.
                if (pointData.Name.Contains("倾倒") || pointData.Name.Contains("信号") || pointData.Name.Contains("下雨"))
                {
                    return this.BoolTemplate;
                }
            }

            return NormalTemplate;
        }
    }
}
