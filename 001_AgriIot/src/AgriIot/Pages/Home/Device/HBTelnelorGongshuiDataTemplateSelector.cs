/*
 * Chooses how each point item is shown in a Xamarin.Forms list: a point with no unit, RwMode 0 and
 * Store 1 gets the lamp-image template, and every other item, including objects that are not
 * PointDataModel, gets the normal template.
 */
using System;
using AgriIot.DataLogic;

namespace AgriIot.Pages.Home.Device
{
    public class HBTelnelorGongshuiDataTemplateSelector: Xamarin.Forms.DataTemplateSelector
    {
        public Xamarin.Forms.DataTemplate NormalTemplate { get; set; }
        public Xamarin.Forms.DataTemplate BoolLampImageTemplate { get; set; }

        protected override Xamarin.Forms.DataTemplate OnSelectTemplate(object item, Xamarin.Forms.BindableObject container)
        {
            // The as-cast yields null for any other item type, which then falls through to the
            // final NormalTemplate return.
            var pointData = (item as PointDataModel);
            if (pointData != null)
            {
                if(string.IsNullOrEmpty(pointData.Unit) )
                {
                    // A unitless point failing this test also falls through to the final return,
                    // so RwMode 1 with Store 1 shows NormalTemplate.
                    if (pointData.RwMode == 0 && pointData.Store == 1 )
                    {
                        if (pointData.Name.Contains("远程") || pointData.Name.Contains("故障") || pointData.Name.Contains("急停") )
                        {
                            return BoolLampImageTemplate;
                        }
                        else
                        {
                            return BoolLampImageTemplate;
                        }
                    }
                }
                else
                {
                    return NormalTemplate;
                }
            }
            return NormalTemplate;
        }
    }
}
