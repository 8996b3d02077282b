/*
 * Picks the template for each point item: read-only, Bool-stored points whose name contains any of
 * three keywords get BoolLampImageTemplate, and all others get NormalTemplate.
 */
using Xamarin.Forms;
using static AgriIot.DataLogic.PointDataModel;

namespace AgriIot.Pages.Home.Device
{
    public class ChuShuiGuanDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate NormalTemplate
        {
            set;
            get;
        }
        public DataTemplate BoolLampImageTemplate
        {
            set;
            get;
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var vm = item as AgriIot.DataLogic.PointDataModel;

            // An item that is null or isn't a PointDataModel fails this test and falls through to
            // NormalTemplate.
            if(vm != null && vm.RwMode == (int)enumRWMode.ro && vm.Store == (int)enumDeviceStore.Bool)
            {
                if(vm.Name.Contains("远程")|| vm.Name.Contains("故障") || vm.Name.Contains("急停"))
                {
                    return BoolLampImageTemplate;
                }
            }
            return NormalTemplate;
        }
    }
}
