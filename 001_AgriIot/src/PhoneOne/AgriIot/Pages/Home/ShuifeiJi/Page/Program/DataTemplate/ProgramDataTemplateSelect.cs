/*
 * Chooses the list-item template for each program entry. Entries with program type 0 get the
 * rounding template. Other entries get the linked template when their trigger mode is above zero,
 * and the common template otherwise.
 */
using AgriIot.DataLogic;
using Plugin.Badge.Abstractions;
using Xamarin.Forms;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Program
{
    public class ProgramDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate CommonDataTemplate { get; set; }
        public DataTemplate CommonLinkDataTemplate { get; set; }
        public DataTemplate RoundingDataTemplate { get; set; }

        /// <summary>
        /// Returns null for a branch whose template property was never set.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is DRANORORoundingComminProgramModel model)
            {
                if (model.ProgramType == 0)
                {
                    return RoundingDataTemplate;
                }
                else
                {
                    // A trigger mode of zero or below means no linked trigger, so the common
                    // template is used.
                    if (model.TriggerMode > 0)
                    {
                        return CommonLinkDataTemplate;
                    }
                    else
                    {
                        return CommonDataTemplate;
                    }
                }
            }
            else
            {
                // Items that are not program models, including null, fall back to the common
                // template.
                return CommonDataTemplate;
            }
        }
    }
}
