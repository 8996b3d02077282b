/*
 * Shows the gateways of one device as a list and opens pages to add a gateway or view one.
 * OnAppearing loads the list the first time the page appears, and again whenever IsDataReUpdate
 * has been set to true. The add and detail pages get this page itself along with the device id.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Serve;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Gateway
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GatewaySetingPage :ContentPage , IDataUpdatable
    {
        int m_deviceId;
        /// <summary>
        /// Stays 0 until the first load attempt finishes, then becomes 1; it is read and written
        /// with Thread.VolatileRead and VolatileWrite.
        /// </summary>
        int m_dataLoad;

        public GatewaySetingPage(int devId)
        {
            InitializeComponent();
            m_deviceId = devId;
        }


        /// <summary>
        /// When true, the next OnAppearing reloads even after the first load, then the flag is
        /// cleared.
        /// </summary>
        public bool IsDataReUpdate { get; set; }

        protected override async  void OnAppearing()
        {
            base.OnAppearing();
            // On the first show m_dataLoad is 0, so the list loads; coming back with the flag
            // still false skips the request.
            if ((Thread.VolatileRead(ref m_dataLoad) == 0)
                 || IsDataReUpdate == true)
            {
                // RequestGatewayData catches its own exceptions, so both flags below are updated
                // even when the request fails.
                await RequestGatewayData();
                IsDataReUpdate = false;
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }


        private void IbtnBack_Click(object sender, EventArgs e)
        {
            this.Navigation.PopAsync();
        }

        /// <summary>
        /// 获取数据
        /// </summary>
        /// <returns></returns>
        public async Task RequestGatewayData()
        {
            try
            {
                ArrayResult<DRANOROGateway> itemsResult = await ApiClient.GetInstance().GetWaterFertilizerGatewaysAsync(m_deviceId);
                // A status of 0 means success; any other status shows the server's Msg as a short
                // alert.
                if (itemsResult.Status == 0)
                {
                    // A null Result with status 0 leaves the list already shown as it is.
                    if (itemsResult.Result != null)
                    {
                        {
                            List<DRANOROGatewayModel> itemList = new List<DRANOROGatewayModel>();
                            foreach (var item in itemsResult.Result)
                            {
                                var model = new DRANOROGatewayModel
                                {
                                    Id = item.Id,
                                    Name = item.Name,
                                    Mac = item.Mac,
                                    LinkMode = item.LinkMode,
                                    SerialPort = item.SerialPort,
                                    OfflineLimit = item.OfflineLimit,
                                    Category = item.Category,
                                };
                                itemList.Add(model);
                            }

                            // Assigning ItemsSource on the main thread keeps the ListView update
                            // on the UI thread.
                            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                            {
                                lvw_gateway.ItemsSource = itemList;
                            });
                        }
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(itemsResult.Msg);
                }
            }
            catch (Exception)
            {
                // Any exception, from the request or from mapping the items, shows the same
                // network-error alert.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void AddGateway_Tapped(object sender, EventArgs e)
        {
            this.Navigation.PushAsync(new AddGatewayPage(m_deviceId, this));
        }

        private void lvw_gateway_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Only DRANOROGatewayModel items open the detail page; the selection is cleared in
            // every case.
            if (e.Item is DRANOROGatewayModel gateway)
            {
                this.Navigation.PushAsync(new GatewayInfoPage(m_deviceId, gateway, this));
            }

            //Deselect Item
            lvw_gateway.SelectedItem = null;
        }

    }
}
