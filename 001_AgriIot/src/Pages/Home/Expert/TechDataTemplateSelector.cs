/*
 * Chooses the template for each item of a list: an ExpertVideo gets VideoTemplate, and every other
 * item, null included, gets NormalTemplate. Both templates must be set through the properties
 * before the list uses this selector.
 */
using AgriIot.Api.Models;
using Xamarin.Forms;

namespace AgriIot.Pages.Home.Expert
{
    /// <summary>
    /// 技术列表: 专家视频用视频样式, 技术文章用普通样式
    /// </summary>
    public class TechDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate NormalTemplate { get; set; }
        public DataTemplate VideoTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return item is ExpertVideo ? VideoTemplate : NormalTemplate;
        }
    }
}
