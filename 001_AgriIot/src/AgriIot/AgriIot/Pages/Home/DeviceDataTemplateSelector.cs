/*
 * Picks one of two templates for each item from the device model's status; items of any other type
 * get the offline template.
 */
using Xamarin.Forms;

namespace AgriIot.Pages.Home
{
    public class DeviceDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate OnlineTemplate { get; set; }
        public DataTemplate OfflineTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is DataLogic.DeviceBaseModel model)
            {
                // Only a Status of exactly 0 selects OnlineTemplate; any other value selects
                // OfflineTemplate.
                return model.Status == 0 ? OnlineTemplate : OfflineTemplate;
            }
            else 
            {
                return OfflineTemplate;
            }
        }
    }
}
