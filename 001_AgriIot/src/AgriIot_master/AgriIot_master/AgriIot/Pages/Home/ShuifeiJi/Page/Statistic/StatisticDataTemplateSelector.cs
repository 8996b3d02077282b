/*
 * Chooses a Xamarin.Forms template per bound item: statistic models with a null or empty irrigate
 * mode get the valve template, and everything else gets the program template.
 */
using AgriIot.DataLogic;
using Xamarin.Forms;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Statistic
{
	public class StatisticDataTemplateSelector : DataTemplateSelector
	{
        public DataTemplate ValveDataTemplate { get; set; }
		public DataTemplate ProgramDataTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // A null item or any other type becomes null here, so it falls through to the program
            // template.
            var statisticModel = item as DRANOROProgramStatisticModel;
            if (statisticModel != null && string.IsNullOrEmpty(statisticModel.IrrigateMode))
            {
                return ValveDataTemplate;
            }

            return ProgramDataTemplate;
        }
	}
}
