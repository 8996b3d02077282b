/*
 * Chooses ExpertTemplate for Experts items and NormalTemplate for every other item, null included,
 * so one list can mix experts with other entries.
 */
using AgriIot.DataLogic;
using Xamarin.Forms;

namespace AgriIot.Pages.Home.Expert
{
    /// <summary>
    /// 选择列表: 专家显示姓名(专业), 其他(作物等)只显示名称
    /// </summary>
    public class ExpertDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate NormalTemplate { get; set; }
        public DataTemplate ExpertTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return item is Experts ? ExpertTemplate : NormalTemplate;
        }
    }
}
