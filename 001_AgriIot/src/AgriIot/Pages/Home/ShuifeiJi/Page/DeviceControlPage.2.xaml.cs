/*
 * Shows a pull-to-refresh list of devices from App.sh and passes switch changes to other code
 * through MessagingCenter. Unless Cons.storePath is "FBF", entries whose ComCode is "SK" are left
 * out, both when the page is built and on each refresh. The page also listens for "LikeAdded"
 * messages whose sender is a DeviceControlPage, and it closes itself as a modal page when the
 * argument is 0.
 */
using AgriIot.Controls;
using AgriIot.CusSignalRClient;
using AgriIot.tools;
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceControlPage : ContentPage
    {
        public DeviceControlPage()
        {
            InitializeComponent();
            if (!Equals(Cons.storePath, "FBF"))
            {
                cc.ItemsSource = App.sh.FindAll(at => !at.ComCode.Equals("SK"));
            }
            else
            {
                cc.ItemsSource = App.sh;
            }
            MessagingCenter.Subscribe<DeviceControlPage, int>(this, "LikeAdded", (sender, arg) =>
            {
                if (arg == 0)
                {
                    Navigation.PopModalAsync();
                }
            });
        }

        private void Ccc_Refreshing(object sender, System.EventArgs e)
        {
            // Clearing the source first makes the list rebind even when the FBF branch assigns the
            // same App.sh instance again.
            cc.ItemsSource = null;

            if (!Equals(Cons.storePath, "FBF"))
            {
                cc.ItemsSource = App.sh.FindAll(at => !at.ComCode.Equals("SK"));
            }
            else
            {
                cc.ItemsSource = App.sh;
            }
            // Stops the refresh spinner, which otherwise stays visible.
            cc.IsRefreshing = false;
        }

        private void ShuangkongDDFSwitch_Toggled(object sender, EventArgs e)
        {
            try
            {
                // A message is sent only when the bound device's IsSwitch is false. If the
                // BindingContext is not a device, the cast throws, the catch swallows it, and
                // nothing is sent.
                if (((Controls.device)((Xamarin.Forms.View)sender).BindingContext).IsSwitch == false)
                {
                    MessagingCenter.Send(this, "AddPerson", "Switch");
                }
            }
            catch
            {
                return;
            }
        }
        private void ShuangkongDDFSwitchTwo_Toggled(object sender, EventArgs e)
        {
            try
            {
                if (((Controls.device)((Xamarin.Forms.View)sender).BindingContext).IsSwitch == false)
                {
                    // "SwitchTwo" tells subscribers that the second switch was toggled, not the
                    // first.
                    MessagingCenter.Send(this, "AddPerson", "SwitchTwo");
                };
            }
            catch
            {
                return;
            }
        }
    }
}
