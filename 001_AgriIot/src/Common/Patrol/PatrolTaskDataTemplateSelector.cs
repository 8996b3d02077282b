/*
 * Picks a template for each patrol task entry: tasks whose Status is 2 use FinishTaskTemplate, and
 * every other entry uses NormalTaskTemplate.
 */
using AgriIot.DataLogic;
using Xamarin.Forms;

namespace IOTPlatform.Pages.Patrol
{
    public class PatrolTaskDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate NormalTaskTemplate { get; set; }
        public DataTemplate FinishTaskTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item,
                         BindableObject container)
        {
            PatrolTaskModel cm = item as PatrolTaskModel;
                // A null item, a non-PatrolTaskModel item or any Status other than 2 falls through
                // to NormalTaskTemplate.
                if (cm!=null&&cm.Status == 2)
                {
                    return FinishTaskTemplate;
                }
                return NormalTaskTemplate;
        
        }
    }


}
