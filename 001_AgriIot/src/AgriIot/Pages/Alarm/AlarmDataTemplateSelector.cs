/*
 * Chooses one of four settable row templates for each alarm item from its numeric Status, which
 * Xamarin.Forms asks for item by item; items that are not AlarmDataModel, or carry an unlisted
 * status, get AckedTemplate.
 */
using AgriIot.DataLogic;
using Xamarin.Forms;

namespace AgriIot.Pages.Alarm
{
    public class AlarmDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// 忽略模板
        /// </summary>
        public DataTemplate IgnoreTemplate { get; set; }
        /// <summary>
        /// 确认模板
        /// </summary>
        public DataTemplate AckedTemplate { get; set; }
        /// <summary>
        /// 处理模板
        /// </summary>
        public DataTemplate HandledTemplate { get; set; }
        /// <summary>
        /// 分级模板
        /// </summary>
        public DataTemplate GradedTemplate { get; set; }
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The as cast yields null rather than throwing for other item types, which sends them
            // to the fallback at the end.
            var alarm = item as AlarmDataModel;

            if (alarm != null)
            {
                switch (alarm.Status)
                {
                    case 2:
                        return IgnoreTemplate;
                    case 3:
                        return HandledTemplate;
                    case 4:
                        return GradedTemplate;
                    // Every other status, such as 0, 1 or 5, shares the acked layout.
                    default:
                        return AckedTemplate;
                }
            }
            return AckedTemplate;
        }
    }
}
