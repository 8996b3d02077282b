/*
 * Chooses a Xamarin.Forms data template for each point item. Only a PointDataModel with SignalType
 * 0 and a RwMode other than 0 gets a write template, split by whether its Name contains "1路".
 * Everything else gets DigitalReadTemplate, including other item types and null.
 */
using AgriIot.DataLogic;
using Xamarin.Forms;

namespace AgriIot.Pages.Home.Device
{
    public class ShuangKongDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DigitalReadTemplate { get; set; }

        public DataTemplate DigitalWriteTemplate1 { get; set; }

        public DataTemplate DigitalWriteTemplate2 { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is PointDataModel x)
            {
                if (x.SignalType == 0)
                {
                    // 数字量
                    if (x.RwMode == 0)
                    {
                        // 点位读写模式（0 - 只读，1 - 读写）
                        return DigitalReadTemplate;
                    }

                    // Name must be non-null at this point, or Contains throws. This is reached
                    // only for writable items with SignalType 0.
                    if (x.Name.Contains("1路"))
                    {
                        return DigitalWriteTemplate1;
                    }

                    return DigitalWriteTemplate2;
                }
                else
                {
                    // Any non-zero SignalType is shown read-only, whatever its RwMode.
                    return DigitalReadTemplate;
                }
            }
            else
            {
                return DigitalReadTemplate;
            }
        }
    }
}
