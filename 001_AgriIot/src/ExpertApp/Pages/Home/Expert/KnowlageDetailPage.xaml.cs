/*
 * Displays one Disaster record supplied by the caller: the constructor stores it, each appearance
 * binds it as the page's data, the back button pops this page, and a tap opens the detail page of
 * that record's expert.
 */
using AgriIot.Common;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Expert
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class KnowlageDetailPage : ContentPage
    {
        /// <summary>
        /// Set once in the constructor, then read both for binding and for the ExpertId used on
        /// tap.
        /// </summary>
        Api.Models.Disaster m_treatment;
        public KnowlageDetailPage(Api.Models.Disaster treatment)
        {
            InitializeComponent();
            m_treatment = treatment;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            this.BindingContext = m_treatment;
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new ExpertDetailPage(m_treatment.ExpertId));
        }
    }
}
