/*
 * Builds item templates in code for two collection views declared in the page markup. One template
 * shows an Image whose source binds to each item's Name, which matches ConditionName items. The
 * other shows an ImageButton bound to each item's Source.
 */
using Xamarin.Forms;

namespace AgriIot.Pages.Alarm
{
    public partial class AlarmRecordDetailPage : ContentPage
    {
        private void DataTemplate_ImgConditionName()
        {
            DataTemplate itemTemp = new DataTemplate(
                () =>
                {
                    Image imageName = new Image();
                    imageName.SetBinding(Image.SourceProperty, new Binding("Name"));
                    imageName.WidthRequest = 50;
                    imageName.Scale = 1;
                    imageName.Aspect = Aspect.Fill;
                    imageName.Margin = new Thickness(5);
                    imageName.BackgroundColor = Color.FromHex("#00000000");
                    return imageName;
                }
                );
            // Replaces any template previously set on colle_images.
            colle_images.ItemTemplate = itemTemp;
        }

        private void DataTemplate_ImgUpConditionName()
        {
            DataTemplate itemTemp = new DataTemplate(
                () =>
                {
                    ImageButton imageBtn = new ImageButton();
                    imageBtn.SetBinding(ImageButton.SourceProperty, new Binding("Source"));
                    imageBtn.Margin = new Thickness(0, 3);
                    // A scale of 0.6 renders the button at 60 percent of its laid-out 30-unit
                    // height.
                    imageBtn.Scale = 0.6;
                    imageBtn.BackgroundColor = Color.FromHex("#00000000");
                    imageBtn.HeightRequest = 30;
                    imageBtn.Aspect = Aspect.AspectFit;
                    return imageBtn;
                }
                );
            star_images.ItemTemplate = itemTemp;
        }

    }
}
