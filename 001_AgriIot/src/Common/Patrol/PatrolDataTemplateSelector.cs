/*
 * Picks a template for each condition entry: entries whose Status is 1 use OnSelectedTemplate, and
 * all others use NormalTemplate.
 */
using AgriIot.DataLogic;
using Xamarin.Forms;

namespace IOTPlatform.Pages.Patrol
{
    public class PatrolDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate NormalTemplate { get; set; }
        public DataTemplate OnSelectedTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item,
                         BindableObject container)
        {
                ConditionName nodeConditionName = item as ConditionName;
                // A null item, a non-ConditionName item or any Status other than 1 gets
                // NormalTemplate. If the chosen template property was never set, null is returned.
                if (nodeConditionName != null && nodeConditionName.Status == 1)
                {
                    return OnSelectedTemplate;
                }
                return NormalTemplate;
        }
    }


}
