/*
 * Shows one ExpertTechnology item under a caller-given title, binding it only when the page
 * appears; a back button pops this page and a tap pushes the detail page for the item's expert id.
 */
using AgriIot.Api.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Expert
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class KnowlageInfoPage : ContentPage
    {
        private ExpertTechnology m_notification;
        public KnowlageInfoPage(ExpertTechnology notification, string title)
        {
            InitializeComponent();
            lbl_title.Text = title;
            m_notification = notification;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so coming back from the detail page sets the same stored
            // item again.
            BindingContext = m_notification;
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Passes only the id from the item stored in the constructor.
            Navigation.PushAsync(new ExpertDetailPage(m_notification.ExpertId));
        }
    }
}
