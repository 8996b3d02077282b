/*
 * Entry subclass with a fixed 40-unit height, zero margin and a pale green background; ReadOnly
 * just forwards to IsReadOnly.
 */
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

		/// <summary>
		/// 只读(不弹出键盘, 由 Focused 打开选择)
		/// </summary>
		public bool ReadOnly
		{
			get => IsReadOnly;
			set => IsReadOnly = value;
		}


	}
	public interface IGetRender{
		
	}

}
