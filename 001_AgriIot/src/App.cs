/*
 * Builds the app's navigation stack with the login page as its root. It also starts message
 * receiving in the background as soon as the app is created.
 */
using Xamarin.Forms;

using AgriIot.Pages;
using AgriIot.DataLogic;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;

namespace AgriIot
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();

            var nav = new NavigationPage(new LoginPage());

            nav.BarBackgroundColor = Color.FromHex("#56C357");
            MainPage = nav;

            // Task.Run keeps the receive loop off the UI thread, so the constructor returns
            // without waiting for it.
            Task.Run(MessageManager.Instance.StartRecvMsg);
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
