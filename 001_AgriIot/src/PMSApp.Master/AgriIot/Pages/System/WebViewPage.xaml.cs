/*
 * Shows a page with a title label and an embedded web view loaded from the given URL, and leaves
 * it with a single navigation pop when back is tapped.
 */
using AgriIot.Common;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AgriIot.Views;
using GalaSoft.MvvmLight.Messaging;

namespace AgriIot.Pages.System
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebViewPage : ContentPage
    {
        private bool m_disposed = false;
        public WebViewPage(string title ,string url)
        {
            this.InitializeComponent();

            lbl_title.Text = title;
            cus_wkview.WebURL = url;
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                // The flag is set under the lock, so repeated back taps pop this page at most
                // once.
                if (!this.m_disposed)
                {
                    this.Navigation.PopAsync();
                    this.m_disposed = true;
                }
            }
        }
    }
}
