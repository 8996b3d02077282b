/*
 * Picks which of two templates a list shows for each device entry, based on its signal type. Both
 * templates come from the two settable properties.
 */
using AgriIot.DataLogic;
using Xamarin.Forms;

namespace IOTPlatform.Pages.Map
{
   public class LandDeviceDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ControlTemplate { get; set; }
        public DataTemplate SensorTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item,
                         BindableObject container)
        {
            DeviceTypeModel deviceType = item as DeviceTypeModel;
            // Only a DeviceTypeModel with SignalType 0 gets ControlTemplate. Null items, other
            // types and any other signal value fall back to SensorTemplate.
            if(deviceType != null && deviceType.SignalType==0)
            {
                return ControlTemplate;
            }
            return SensorTemplate;
        }
    }
}
