/*
 * Picks a Xamarin.Forms data template for each bound item, and both selectors below use the same
 * rules. Only a PointDataModel whose Unit is null or empty can get a special template. If its name
 * contains any of the three listed fragments, it gets BoolLampImageTemplate. Otherwise, a read
 * mode of 0 plus a value that passes BitUtils.IsVoildInt maps the integers 0, 1 and 2 to
 * HuiseTemplate, LvseTemplate and HongseTemplate. Every other case gets NormalTemplate.
 */
using AgriIot.DataLogic;
using AgriIot.Utils;
using System;
using Xamarin.Forms;

namespace AgriIot.Pages.Home.Device
{

    /// <summary>
    /// 第一个温室
    /// </summary>
    public class SXWenShiDa1DataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate NormalTemplate { set; get; }

        public DataTemplate HongseTemplate { set; get; }

        public DataTemplate LvseTemplate { set; get; }

        public DataTemplate HuiseTemplate { set; get; }

        public DataTemplate BoolLampImageTemplate { set; get; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            PointDataModel data = item as PointDataModel;
            // An item that is not a PointDataModel leaves data null, and a non-empty Unit marks a
            // value with a unit; both cases skip straight to NormalTemplate.
            if (data != null && string.IsNullOrEmpty(data.Unit))
            {
                //远程/手自动
                //气压故障/设施气压低故障/湿帘排风机风机保护开关/排风机1保护开关/加热保护开关/内循环保护开关/二氧化碳低压故障/二氧化碳发生器故障
                //清洗泵/补水泵
                if (data.Name.Contains("远程") || data.Name.Contains("故障") || data.Name.Contains("急停"))
                {
                    // The name test runs before the value test, so a matching point gets the lamp
                    // template whatever its RwMode or Value.
                    return BoolLampImageTemplate;
                }
                else if (data.RwMode == 0 && BitUtils.IsVoildInt(data.Value))
                {
                    // A Value of 2 returns HongseTemplate, while a value such as 3 matches no case
                    // and falls through to NormalTemplate.
                    switch (Convert.ToInt32(data.Value))
                    {
                        case 0: return HuiseTemplate;
                        case 1: return LvseTemplate;
                        case 2: return HongseTemplate;                     
                    }
                }            
            }
            return NormalTemplate;
        }
    }

    /// <summary>
    /// 第二个温室
    /// </summary>
    public class SXWenShiDa2DataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate NormalTemplate { set; get; }

        public DataTemplate HongseTemplate { set; get; }

        public DataTemplate LvseTemplate { set; get; }

        public DataTemplate HuiseTemplate { set; get; }

        public DataTemplate BoolLampImageTemplate { set; get; }

        /// <summary>
        /// This uses the same logic as SXWenShiDa1DataTemplateSelector, step for step, but as a
        /// separate class, so a change to one does not reach the other.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            PointDataModel data = item as PointDataModel;
            if (data != null && string.IsNullOrEmpty(data.Unit))
            {
                //远程锁
                //气压故障
                //排风机 风机保护开关
                //湿帘风机风机保护开关
                //加热保护开关
                //二氧化碳低压故障
                //吊蔓水箱冲洗泵(清洗泵)
                //吊蔓水箱补水泵(补水泵)
                if (data.Name.Contains("远程") || data.Name.Contains("故障") || data.Name.Contains("急停"))
                {
                    return BoolLampImageTemplate;
                }
                else if (data.RwMode == 0 && BitUtils.IsVoildInt(data.Value))
                {
                    switch (Convert.ToInt32(data.Value))
                    {
                        case 0: return HuiseTemplate;
                        case 1: return LvseTemplate;
                        // As in the first selector, any integer outside 0 to 2 leaves the switch
                        // and ends at NormalTemplate.
                        case 2: return HongseTemplate;
                    }
                }
            }
            return NormalTemplate;
        }
    }

}
