/*
 * Sets up how two item views on the patrol return page draw their items: a strip of images and a
 * list of centred text. Each DataTemplate runs its factory once per item, so every item gets its
 * own new controls, bound to that item's Name property.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Patrol
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PatrolReturnPage : ContentPage
    {
        private void SetItemTemplates()
        {
            colle_images.ItemTemplate = new DataTemplate(() =>
            {
                var image = new Image
                {
                    WidthRequest = 50,
                    BackgroundColor = new Color(0, 0, 0, 0),
                    Scale = 1,
                    Aspect = Aspect.Fill
                };
                // A string in Name is turned into an image source by the framework's converter.
                image.SetBinding(Image.SourceProperty, "Name");
                return image;
            });

            lvw_land.ItemTemplate = new DataTemplate(() =>
            {
                var label = new Label
                {
                    FontSize = 14,
                    TextColor = Color.Black,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                label.SetBinding(Label.TextProperty, "Name");

                var stack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.Center
                };
                stack.Children.Add(label);

                // ListView item templates must produce a Cell, so the layout is wrapped in a
                // ViewCell.
                return new ViewCell { View = stack };
            });
        }
    }
}
