/*
 * Shows a list of crops and the questions belonging to the currently chosen crop's Id. When the
 * page appears and either the load flag is 0 or IsDataReUpdate is set, it first loads crops, which
 * sets m_expertId to the first crop's Id. It then loads questions for that Id. Leaving the page or
 * pressing back resets the flag to 0, so the next appearance loads again. Picking a crop in the
 * popup changes the Id and reloads the questions, and picking a question opens its detail page.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Serve;
using System;
using System.Collections.Generic;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.EDMS
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EdmsPage : ContentPage,IDataUpdatable
    {
        private List<Crop> m_crops = new List<Crop>();
        private string m_expertId =string.Empty;
        private bool m_disposed;
        private int m_dataLoad;
        /// <summary>
        /// Backing list for lvw_edmsLike; InitEdmsDatas rebuilds it in place on every load.
        /// </summary>
        public List<QuestionModel> m_qustion = new List<QuestionModel>();
        public EdmsPage()
        {
            InitializeComponent();
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The flag is 0 on first show and after OnDisappearing or the back handler;
            // IsDataReUpdate forces a reload even when the flag is 1.
            if (0 == Thread.VolatileRead(ref m_dataLoad) || IsDataReUpdate)
            {
                // Crops must load first because they supply m_expertId, the key the question
                // request uses.
                await CropsAlarmDatas();

                await InitEdmsDatas();

                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Thread.VolatileWrite(ref m_dataLoad, 0);
        }
        /// <summary>
        /// Publicly settable, so code holding this page can request a reload on the next
        /// OnAppearing.
        /// </summary>
        public bool IsDataReUpdate { get; set; }

        private async global::System.Threading.Tasks.Task InitEdmsDatas()
        {
            try
            {
                m_qustion.Clear();
                var device = await ApiClient.GetInstance().GetQuestionsAsync(m_expertId);
                // Status 0 is treated as success; any other status or a null Result leaves the
                // list cleared and the view not reassigned.
                if (device.Status == 0)
                {
                    if (device.Result != null)
                    {
                        foreach (var item in device.Result)
                        {
                            QuestionModel deviceModel = new QuestionModel
                            {
                                Id = item.Id,
                                Expert = item.Expert,
                                Photo = item.Photo,
                                AskTime = item.askTime,
                                Answer = item.Answer,
                                Status = item.Status,
                                AnswerTime = item.AnswerTime,
                                Asking = item.Asking,
                            };

                            m_qustion.Add(deviceModel);
                        }
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            // Clearing ItemsSource before assigning the same list instance makes
                            // the view rebind, since setting an identical reference would not
                            // count as a change.
                            lvw_edmsLike.ItemsSource = null;
                            lvw_edmsLike.ItemsSource = m_qustion;
                        });
                    }

                }
            }
            catch
            {

                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");

            }
        }



        private async global::System.Threading.Tasks.Task CropsAlarmDatas()
        {
            try
            {
                lvw_crop.ItemsSource = null;
                m_crops.Clear();
                var ret = await ApiClient.GetInstance().GetCropsAsync();
                if (0 == ret.Status)
                {
                 
                    // With no crops, m_expertId keeps its earlier value (empty on first load) and
                    // the label is not changed.
                    if (ret.Result != null && ret.Result.Length > 0)
                    {
                        m_expertId = ret.Result[0].Id;
                        lbl_GroupName.Text = ret.Result[0].Name;
                        m_crops.AddRange(ret.Result);
                    }
                    lvw_crop.ItemsSource = m_crops;
                }
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        void IbtnBack_Click(Object sender, EventArgs e)
        {

            // The lock and m_disposed together let repeated back taps pop the page only once.
            lock (this)
            {
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                    IsDataReUpdate = false;
                }
                Thread.VolatileWrite(ref m_dataLoad, 0);
            }


        }

        private async void BtnSave_Clicked(object sender, EventArgs e)
        {
           await Navigation.PushAsync(new EdmsAddPage());
        }




        private void LvwDevices_ItemSelected(Object sender, SelectedItemChangedEventArgs e)
        {
            var selectedItem = e.SelectedItem as QuestionModel;
            if (selectedItem != null)
            {
                // Passes this page along so the detail page can refer back to it.
                Navigation.PushAsync(new EdmsInfoPage(selectedItem,this));
            }
        }

        private void SlBackground_Tapped(Object sender, EventArgs e)
        {
            ShowPopLandViews(false);
        }






        private void LblAllGroup_Tapped(Object sender, EventArgs e)
        {
            ShowPopLandViews(true);
        }



        private void lvw_crop_ItemSelected(Object sender, SelectedItemChangedEventArgs e)
        {
            var selectedItem = e.SelectedItem as Crop;
            if (selectedItem != null)
            {
                m_expertId = selectedItem.Id;
                lbl_GroupName.Text = selectedItem.Name;
            }
            ShowPopLandViews(false);
            // Called without await; network errors are caught and alerted inside InitEdmsDatas
            // itself.
            InitEdmsDatas();
        }



        /// <summary>
        /// Shows or hides the crop picker popup by toggling its background, container and list
        /// together.
        /// </summary>
        private void ShowPopLandViews(bool bShow)
        {

            bgStack.IsVisible = bShow;
            groupView.IsVisible = bShow;
            groupStack.IsVisible = bShow;
            lvw_crop.IsVisible = bShow;
        }


    }




}
