/*
 * Shows one expert video: each appearance after a disappearance rebinds the page and loads the
 * video URL into the player, the back button pops the page at most once, and a tap opens the
 * expert's detail page.
 */
using AgriIot.Api.Models;
using FormsVideoLibrary;
using System;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Video
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExpertVideoInfoPage : ContentPage
    {

        private bool m_disposed = false;
        /// <summary>
        /// 0 means the next OnAppearing binds and loads the video; 1 means it is already loaded
        /// until the page disappears.
        /// </summary>
        private int m_dataLoad = 0;
        private ExpertVideo m_expVideo;
        public ExpertVideoInfoPage(ExpertVideo expVideo)
        {
            InitializeComponent();
            m_expVideo = expVideo;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                BindingContext = m_expVideo;
                // A null or empty Url leaves the player source unset.
                if (!string.IsNullOrEmpty(m_expVideo.Url))
                {
                    videoPlayer.Source = VideoSource.FromUri(m_expVideo.Url);
                }
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Reset so that returning to this page reloads the video.
            Thread.VolatileWrite(ref m_dataLoad, 0);

        }
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                // Stops a repeated tap from popping a further page off the stack.
                if (!m_disposed)
                {
                    this.Navigation.PopAsync();
                    m_disposed = true;
                }
            }

        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            this.Navigation.PushAsync(new AgriIot.Pages.Home.Expert.ExpertDetailPage(m_expVideo.ExpertId));
        }
    }
}
