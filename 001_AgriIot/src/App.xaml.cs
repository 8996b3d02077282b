/*
 * Builds the root page at startup: a navigation stack rooted at the index page when a login token
 * is recorded, otherwise at the login page. It then logs the thread pool limits to the console.
 */
using System;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AgriIot.Pages.Login;
using AgriIot.Pages.Home;
using AgriIot.Domains.Helpers;
using AgriIot.Pages.DomainService.User;
using AgriIot.Pages.DomainService.Enterprize;
using GalaSoft.MvvmLight.Messaging;

namespace AgriIot
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
            if (TokenHelper.IsLogined())
                MainPage = new NavigationPage(new IndexPage());
            else
                MainPage = new NavigationPage(new LoginPage());
            int maxThreads, minThreads;
            // The second out value is the maximum number of completion-port threads, not a
            // minimum, whatever the variable name says.
            ThreadPool.GetMaxThreads(out maxThreads, out minThreads);
            Console.WriteLine("最大线程数量---maxThreads=" + maxThreads.ToString() + " minThreads=" + minThreads.ToString());
        }
    }
}
