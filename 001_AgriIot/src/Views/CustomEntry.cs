using Xamarin.Forms;

namespace AgriIot.Views
{
	public class CustomEntry : Entry
	{
		public CustomEntry()
		{
			HeightRequest = 40;

			Margin = new Thickness(0,0);

			BackgroundColor = Color.FromRgb(231, 248, 237);
		}


	}
	public interface IGetRender{
		
	}

}
