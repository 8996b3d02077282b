/*
 * Chooses which of two settable templates renders each bound item, so read-only digital points
 * display differently from every other item.
 */
using AgriIot.DataLogic;
using Xamarin.Forms;

namespace AgriIot.Pages.Home.Device
{
    /// <summary>
    /// 用于动态模板的DataTemplate选着器
    /// </summary>
    public class TestDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Both templates should be assigned before items render, since an unset property stays
        /// null and that null is returned as the template.
        /// </summary>
        public DataTemplate DigitalReadTemplate { get; set; }

        public DataTemplate DigitalWriteTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The as cast yields null for non-PointDataModel items, which then fall through to
            // DigitalWriteTemplate.
            PointDataModel pointDataModel = item as PointDataModel;
            //SignalType和RwMode均为0时显示数字（开关）输入模板即DigitalReadTemplate，其余显示DigitalWriteTemplate
            if (pointDataModel!=null
                &&pointDataModel.SignalType==0
                && pointDataModel.RwMode==0)
            {
                return DigitalReadTemplate;
            }
            else
            {
                return DigitalWriteTemplate;
            }
            
        }
    }
}
