/*
 * Lets the user pick a start time and an end time through an overlay time picker and shows them in
 * two labels. Tapping a time row opens the overlay and records whether the start row was tapped.
 * Confirming stores the picked value in the matching field and label, while tapping the background
 * only hides the overlay. Back navigation pops the page at most once, using a flag checked under a
 * lock.
 */
using AgriIot.Api;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.System.Timing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TineLenPage : ContentPage
    {
        private bool m_disposed;   //是否已经dispose,是的话表示该页面已经释放
        private readonly long m_id;
        /// <summary>
        /// Set by each tap on a time row and cleared after confirm; it decides whether the picked
        /// value becomes the start or the end time.
        /// </summary>
        private bool m_bStartClick=false;
        private TimeSpan dpStartDate;
        private TimeSpan dpEndDate;

        public TineLenPage(long id)
        {
            InitializeComponent();

            m_id = id;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        private async Task RequestAddOperations()
        {
            // Levels above 3 get the no-permission alert, so level 4 is refused and level 3 passes
            // silently.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");

            }



        }

        private void PopLastPage()
        {
            lock (this)
            {
                // Once set, the flag makes repeated back taps pop only one page.
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            PopLastPage();
        }
        private void SlBackground_Tapped(object sender, EventArgs e)
        {

            ShowTimePicker(false);
        }
        private void ShowTimePicker(bool bshow)
        {
            if (bshow)
            {
                bgStack.IsVisible = true;
                customView.IsVisible = true;
                new_timepicker.IsShowTimePicker = true;
                // TimeSpan.Parse throws if the label text is not a time span. The picker is seeded
                // from the start label even when the end row was tapped.
                new_timepicker.InitTime = TimeSpan.Parse(start_label.Text);
                new_timepicker.IsInitTimePicker = true;
                
            }
            else
            {
                bgStack.IsVisible = false;
                customView.IsVisible = false;
                new_timepicker.IsShowTimePicker = false;
               
            }
        }
       
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {

            ShowTimePicker(true);
            if (sender is StackLayout stack) 
            {                
                // Any other StackLayout, or any other sender type, counts as the end row.
                m_bStartClick = stack == start_layout;
               
            }
            else
                m_bStartClick = false;
            

            
        }

        private void ConfirmButton_Clicked(object sender, EventArgs e)
        {
            ShowTimePicker(false);
            TimeSpan ts = new_timepicker.ReciveTime;
            if (m_bStartClick)
            {
                dpStartDate = ts;
                // TimeSpan.ToString output such as "08:30:00" parses back in ShowTimePicker.
                start_label.Text = ts.ToString();             
            }
            else
            {
                dpEndDate = ts;
                end_label.Text = ts.ToString();
            }
            m_bStartClick = false; 
        }
      
        private void OperationAdd_Click(object sender, EventArgs e)
        {

        }
    }
}
