/*
 * Picks a Xamarin.Forms data template for each list item: a PestImage whose Result is null gets
 * NoneFuncTemplate, any other PestImage gets NormalTemplate, and every other item gets
 * NormalTemplate1.
 */
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using Xamarin.Forms;

namespace AgriIot.Pages.Home.Device
{
    public class PlantControlMoreDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate NormalTemplate { get; set; }

        public DataTemplate NoneFuncTemplate { get; set; }

        public DataTemplate NormalTemplate1 { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is PestImage x)
            {
                if (x.Result == null)
                    return NoneFuncTemplate;

                return NormalTemplate;
            }

            // A null item also lands here, because the type pattern above fails on null.
            return NormalTemplate1;
        }
    } 
}
