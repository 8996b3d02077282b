/*
 * Loads the user's machines the first time the page appears and shows them in a list. For each
 * machine it looks up a street address from its latitude and longitude. It shows how many machines
 * have status 1 out of the total, and sizes the list to fit every row. Tapping a row opens that
 * machine's detail page, and the location button passes the same list instance to a map page.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Serve;
using Xamarin.Essentials;

namespace AgriIot.Pages.Machine
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AgriMachinePage : ContentPage
    {
        /// <summary>
        /// Stays 0 until the first load returns, then set to 1, so coming back to this page does
        /// not reload. It is set even when the load failed, because RequestMechineDatas catches its
        /// own errors.
        /// </summary>
        private int m_dataLoad;
        private readonly List<MechineModel> m_mechineDatas = new List<MechineModel>();

        public AgriMachinePage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                await RequestMechineDatas();

                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }


        private async Task RequestMechineDatas()
        {
            try
            {
                // Cleared first so that a repeated load does not append duplicates.
                m_mechineDatas.Clear();

                ArrayResult<IotMechine> mechineResult = await ApiClient.GetInstance().GetMechineMapDataAsync();

                if (mechineResult.Status == 0)
                {
                    // Counts machines with Status 1. For example, 3 machines with two at status 1
                    // display "2/3".
                    int status = 0;

                    IotMechine[] mechines = mechineResult.Result;

                    if (mechines != null)
                    {
                        foreach (IotMechine mechine in mechines)
                        {
                            MechineModel model = new MechineModel()
                            {
                                Id = mechine.Id,
                                Name = mechine.Name,
                                PlateNumber = mechine.PlateNumber,
                                Lat = mechine.Lat,
                                Lng = mechine.Lng,
                                Status = mechine.Status
                            };

                            if (mechine.Status == 1)
                                ++status;

                            // Each lookup is awaited before the next machine, so addresses are
                            // fetched one at a time and loading time grows with the machine count.
                            model.Address = await RequestAddressAsync(mechine.Lat, mechine.Lng);

                            m_mechineDatas.Add(model);
                        }
                    }

                    lbl_count.Text = $"{status}/{mechines?.Length ?? 0}";

                    // Cleared before the same list instance is assigned again, so the view rebinds
                    // to its new contents.
                    lvw_tasks.ItemsSource = null;

                    // Fits the list to all rows. For example, 4 machines × RowHeight 60 gives 240.
                    lvw_tasks.HeightRequest = m_mechineDatas.Count * lvw_tasks.RowHeight;

                    lvw_tasks.ItemsSource = m_mechineDatas;
                }
            }
            catch
            {
                // Any failure, including a partly filled list, ends in the same short alert.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Returns the formatted address only for status "1" with a non-null regeocode. Otherwise
        /// it returns fallback text, so one failed lookup does not abort the machine load.
        /// </summary>
        private async Task<string> RequestAddressAsync(double lat, double lng)
        {
            try
            {
                GaodeMapLocationResult<RegeocodeModel> locationResult = await ApiClient.GetInstance().GetGaodeMapLocationAsync(lat, lng);

                if (locationResult.Status == "1")
                {
                    RegeocodeModel regeocode = locationResult.Regeocode;

                    if (regeocode != null)
                    {
                        return regeocode.Formatted_address;
                    }
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }

            return "未找到详细地址";
        }


        private void ListTask_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is MechineModel mechine)
            {
                Navigation.PushAsync(new AgriInfoPage(mechine));

                // Clearing the selection lets the same row be tapped again.
                lvw_tasks.SelectedItem = null;
            }
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }


        private void AllLocationButton_Clicked(object sender, EventArgs e)
        {
            if (m_mechineDatas.Count == 0)
            {
                DependencyService.Get<IMessage>().ShortAlert("当前无农机信息");
                return;
            }

            Navigation.PushAsync(new AgriAMapLocationPage(m_mechineDatas));
        }
    }
}
