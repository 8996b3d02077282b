/*
 * Home screen that loads its data only on its first appearance, then opens detail pages when the
 * user taps items. A static flag limits the colour change and the home data load to one run per
 * process. Tapping a daily item opens an hourly page for that day. The system check button opens a
 * pump check page.
 */
using AgriIot.Pages.Customer;
using AgriIot.Pages.Setting;
using AgriIot.Serve;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage, IDataUpdatable
    {
        public HomePage()
        {
            InitializeComponent();
            Application.Current.PageAppearing += this.App_MsgReceiveEvent; // 指定訊息窗口上
        }
        /// <summary>
        /// Static, so every HomePage instance shares it; once true, later instances skip the
        /// first-appearance setup.
        /// </summary>
        public static bool IsShow { get; set; } = false;
        protected override void OnAppearing()
        {
            if (!IsShow)
            {
                ((ContainerPage)this.Parent).BarBackgroundColor = Color.FromHex("#7FD34E");
                HomeControl.Instance.OnLoadDataHome();
                IsShow = true;
            }
        }

        private async void singleDay_Clicked(object sender, System.EventArgs e)
        {
            var item = ((StackLayout)sender);
            // The tapped StackLayout's BindingContext must be a DailyOverview, or this cast
            // throws.
            HomeControl.DailyOverview DailyData = (HomeControl.DailyOverview)item.BindingContext;

            var page = new Customer.HourlyPage(DailyData.DayOfWeek);
            await Application.Current.MainPage.Navigation.PushAsync(page); // 顯示詳細資料
        }
        private async void SystemCheck_Clicked(object sender, System.EventArgs e)
        {
            var page = new Check.PumpCheckPage();
            await Application.Current.MainPage.Navigation.PushAsync(page); // 顯示詳細資料
        }
    }
}
