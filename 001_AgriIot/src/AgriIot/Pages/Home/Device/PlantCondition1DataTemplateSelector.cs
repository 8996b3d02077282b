/*
 * Chooses which Xamarin.Forms data template renders each bound item; the templates are assigned
 * through the public properties.
 */
using Xamarin.Forms;

namespace AgriIot.Pages.Home.Device
{
    public class PlantCondition1DataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate NormalTemplate
        {
            set; get;
        }

        public DataTemplate BoolLampTemplate
        {
            set; get;
        }
        public DataTemplate NonUnitTemplate
        {
            set; get;
        }
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Item and container are not inspected, so every item renders with NormalTemplate.
            return NormalTemplate;
        }
    }
}
