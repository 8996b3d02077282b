using AgriIot.DataLogic;
using Xamarin.Forms;

namespace AgriIot.Pages.Home
{
    /// <summary>
    /// Picks a row template for each point by testing its fields in a fixed order: Store first,
    /// then SignalType, then RwMode, then DeviceTypeId, and Name in one case. Each result is read
    /// from a settable property, so a template left unassigned yields null for the items that reach
    /// it.
    /// </summary>
    public class PointDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DigitalReadTemplate { get; set; }

        public DataTemplate DigitalWriteTemplate { get; set; }

        public DataTemplate AnalogReadTemplate { get; set; }

        public DataTemplate AnalogWriteTemplate { get; set; }

        public DataTemplate LiuLuTemplate { get; set; }

        public DataTemplate PLCReadTemplate { get; set; }

        public DataTemplate WeatherReadTemplate { get; set; }
        public DataTemplate PLCWriteTemplate { get; set; }

        public DataTemplate NoStoreTemplate { get; set; }

        /// <summary>
        /// The as-cast makes null, or any item that is not a PointDataModel, skip every branch.
        /// Example: Store 1, SignalType 0, RwMode 0 and DeviceTypeId 28 gives PLCReadTemplate,
        /// while the same point with RwMode 2 gives DigitalWriteTemplate.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            PointDataModel menuItemVO = item as PointDataModel;

            if (menuItemVO != null)
            {
                // Store is checked before anything else, so Store 0 yields NoStoreTemplate
                // whatever the signal type, mode or device type.
                if (menuItemVO.Store==0)
                {
                    return NoStoreTemplate;
                }
                else
                {
                    // SignalType 0 takes the digital branch, and every other value, negatives
                    // included, takes the analog branch.
                    if (menuItemVO.SignalType == 0)
                    {
                        // RwMode 0 means read here, and any nonzero value means write.
                        // BengFangDataTemplateSelector differs, since it treats only 1 as write.
                        if (menuItemVO.RwMode == 0)
                        {
                            // Device types 19, 28 and 13 share PLCReadTemplate for digital reads.
                            // Only 19 also gets a dedicated template for analog writes below.
                            if (menuItemVO.DeviceTypeId==19 || menuItemVO.DeviceTypeId == 28 || menuItemVO.DeviceTypeId == 13)
                            {
                                return PLCReadTemplate;
                            }
                            else
                            {
                                return DigitalReadTemplate;
                            }
                        }
                        else
                        {
                            return DigitalWriteTemplate;
                        }
                    }
                    else
                    {
                        if (menuItemVO.RwMode == 0)
                        {
                            // Device type 33 is tested first. For device type 2, only a Name equal
                            // to the exact literal in the next condition gives
                            // WeatherReadTemplate, and any other name falls to AnalogReadTemplate.
                            if (menuItemVO.DeviceTypeId==33)
                            {
                                return LiuLuTemplate;
                            }
                            else if (menuItemVO.DeviceTypeId == 2 && menuItemVO.Name=="风向")//气象仪器
                            {
                                return WeatherReadTemplate;
                            }
                            else
                            {
                                return AnalogReadTemplate;
                            }
                           
                        }
                        else
                        {
                            // Device types 28 and 13 get AnalogWriteTemplate here, not a PLC
                            // template.
                            if (menuItemVO.DeviceTypeId == 19)
                            {
                                return PLCWriteTemplate;
                            }
                            else
                            {
                                return AnalogWriteTemplate;
                            }                            
                        }
                    }
                }


            }
            // Reached only when item is null or not a PointDataModel.
            return AnalogReadTemplate;

        }
    }

    /// <summary>
    /// Unlike PointDataTemplateSelector, it never tests Store or DeviceTypeId.
    /// </summary>
    public class BengFangDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DigitalReadTemplate { get; set; }

        public DataTemplate DigitalWriteTemplate { get; set; }

        public DataTemplate AnalogReadTemplate { get; set; }

        public DataTemplate AnalogWriteTemplate { get; set; }

        public DataTemplate GrayImgTemplate { get; set; }

        public DataTemplate GreenImgTemplate { get; set; }

        public DataTemplate NoStoreTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            PointDataModel menuItemVO = item as PointDataModel;

            if (menuItemVO != null)
            {
                if (menuItemVO.SignalType == 0)
                {
                    if (menuItemVO.RwMode == 0)
                    {
                        // Digital read points pick their template from the current BooleanValue:
                        // true gives GreenImgTemplate and false gives GrayImgTemplate.
                        if (menuItemVO.BooleanValue)
                        {
                            return GreenImgTemplate;
                        }
                        else
                        {
                            return GrayImgTemplate;
                        }
                    }
                    else if (menuItemVO.RwMode == 1)
                    {
                        return DigitalWriteTemplate;
                    }
                    else
                    {
                        // Any RwMode other than 0 or 1 falls back to DigitalReadTemplate.
                        return DigitalReadTemplate;
                    }
                    
                }
                else
                {
                    // Analog points treat every nonzero RwMode as write.
                    if (menuItemVO.RwMode == 0)
                    {
                        return AnalogReadTemplate;
                    }
                    else
                    {
                        return AnalogWriteTemplate;
                    }
                                       
                }
            }
            // NoStoreTemplate is returned only for null or non-PointDataModel items, because Store
            // is never checked in this selector.
            return NoStoreTemplate;
        }
    }
}
