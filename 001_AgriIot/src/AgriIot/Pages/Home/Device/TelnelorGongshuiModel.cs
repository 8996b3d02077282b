/*
 * Holds a bindable model with a list of points and one control point, plus a selector that picks a
 * cell template for each point from its Name.
 */
using AgriIot.DataLogic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Xamarin.Forms;

namespace AgriIot.Pages.Home.Device
{
    public class TelnelorGongshuiModel:INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public List<PointDataModel> NormalModel { get; set; }

        public PointDataModel WaterHandleControl { get; set; }
    }

    public class KillLampDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate NormalTemplate { get; set; }
        public DataTemplate BoolTemplate { get; set; }
        public DataTemplate TimeSpanTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Items that are not PointDataModel become null here, skip both checks and get
            // NormalTemplate.
            PointDataModel point = (item as PointDataModel);
            if (point != null)
            {
                // The exact-name test runs first, so that name gets TimeSpanTemplate even if it
                // also contains one of the substrings below.
                if (point.Name.Equals("开启时长"))
                {
                    return TimeSpanTemplate;
                }
                else if (point.Name.Contains("倾倒") || point.Name.Contains("信号") || point.Name.Contains("下雨"))
                {
                    // A match on any of the three substrings, anywhere in the name, selects
                    // BoolTemplate.
                    return BoolTemplate;
                }
            }

            // Fallback for every other name and for non-point items.
            return NormalTemplate;
        }
    }
}
