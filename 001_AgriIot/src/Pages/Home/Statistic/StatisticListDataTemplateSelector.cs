/*
 * Picks a list row template per item: null items get LastOneTemplate and all others get
 * NormalTemplate, both assigned by the owning list.
 */
using Xamarin.Forms;

namespace AgriIot.Pages.Home.Statistic
{
    public class StatisticListDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate NormalTemplate { get; set; }
        public DataTemplate LastOneTemplate { get; set; }
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // If a template was never assigned, null is returned.
            if (item == null)
            {
                return LastOneTemplate;
            }
            else
            {
                return NormalTemplate;
            }
        }
    }
}
