/*
 * Chooses a display template for each list item. A point with PointA set gets ElectTemplate; three
 * named points get KaiTemplate or GuanTemplate depending on BooleanValue; one named point gets
 * HigherTemplate.
 */
using System;
using AgriIot.DataLogic;
using Xamarin.Forms;

namespace AgriIot.Pages.Home.Device
{
    public class BengFangDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate NormalTemplate { get; set; }
        public DataTemplate HigherTemplate { get; set; }
        public DataTemplate ElectTemplate { get; set; }
        public DataTemplate KaiTemplate { get; set; }
        public DataTemplate GuanTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if(item is PointDataModel point)
            {
                // This check runs first, so a point with PointA set gets ElectTemplate even when
                // its Name matches a name below.
                if(point.PointA != null)
                {
                    return ElectTemplate;
                }
                // Names are matched exactly and case-sensitively. A point whose Name is null
                // throws here.
                if(point.Name.Equals("1号电机") || point.Name.Equals("2号电机") || point.Name.Equals("运行模式"))
                {
                    if (point.BooleanValue)
                        return KaiTemplate;
                    return GuanTemplate;
                }
                if(point.Name.Equals("电源电压"))
                {
                    return HigherTemplate;
                }
            }
            // Used for unmatched names and for items that are not PointDataModel.
            return NormalTemplate;
        }
    }
}
