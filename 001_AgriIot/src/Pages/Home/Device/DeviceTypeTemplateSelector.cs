/*
 * Picks a list row template from a DeviceTypeModel's signal type, read/write mode and type id. Any
 * other item falls back to the analog read template.
 */
using AgriIot.DataLogic;
using Xamarin.Forms;

namespace AgriIot.Pages.Home.Device
{
    public class DeviceTypeTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DigitalReadTemplate { get; set; }
        public DataTemplate DigitalWriteTemplate { get; set; }
        public DataTemplate AnalogReadTemplate { get; set; }
        public DataTemplate RainFallTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {


            if (item is DeviceTypeModel info)
            {

                // Worked cases: SignalType 0, RwMode 0 and TypeId 13 give RainFallTemplate.
                // SignalType 0 and RwMode 0 with any other TypeId give DigitalReadTemplate.
                // SignalType 0 with any other RwMode gives DigitalWriteTemplate. Any non-zero
                // SignalType gives AnalogReadTemplate.
                if (info.SignalType == (int)IotSignalType.Digital)
                {
                    if (info.RwMode == (int)RwModeEnum.Read)
                    {
                        return info.TypeId switch
                        {
                            (int)RainIotType.Rainfall => RainFallTemplate,
                            _ => DigitalReadTemplate,


                        };
                    }
                    return DigitalWriteTemplate;
                }

                return AnalogReadTemplate;

            }

            return AnalogReadTemplate;
        }
    }

    /// <summary>
    /// 信号类型(SignalType)
    /// </summary>
    public enum IotSignalType
    {
        /// <summary>
        /// Only the value the selector compares against is defined; every other SignalType takes
        /// the analog branch.
        /// </summary>
        Digital = 0
    }

    /// <summary>
    /// 读写方式(RwMode)
    /// </summary>
    public enum RwModeEnum
    {
        Read = 0
    }

    /// <summary>
    /// 雨量类设备的类型编号
    /// </summary>
    public enum RainIotType
    {
        Rainfall = 13
    }
}
