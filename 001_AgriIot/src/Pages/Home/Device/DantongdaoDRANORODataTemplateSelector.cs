/*
 * Chooses a Xamarin.Forms template for each PointDataModel item from its RwMode, Store and
 * SignalType values. Points with RwMode 0 and Store 1 get the lamp template when their name holds
 * a marker substring, and the normal template otherwise. Points with SignalType 1, RwMode 1 and
 * Store 2 get the write template.
 */
using AgriIot.DataLogic;
using System;
using System.Linq;
using Xamarin.Forms;

namespace AgriIot.Pages.Home.Device
{
    public class DantongdaoDRANORODataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate NormalTemplate { get; set; }
        public DataTemplate WriteTemplate { get; set; }
        public DataTemplate BoolLampImageTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            try
            {
                var istyle = item as PointDataModel;

                if (istyle != null)
                {
                    if (istyle.RwMode == 0 && istyle.Store == 1)
                    {
                        // A null Name throws here, and the catch below turns that into the normal
                        // template.
                        if (istyle.Name.Contains("远程") || istyle.Name.Contains("故障") || istyle.Name.Contains("急停"))
                        {
                            return BoolLampImageTemplate;
                        }
                        else
                        {
                            return NormalTemplate;
                        }
                    }
                    else if (istyle.SignalType == 1 && istyle.RwMode == 1 && istyle.Store == 2)
                    {
                        return WriteTemplate;
                    }

                }
            }
            catch (Exception)
            {
            }
            // Reached for non-PointDataModel items, unmatched field combinations and any
            // exception.
            return NormalTemplate;
        }
    }
}
