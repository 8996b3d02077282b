/*
 * Shows the water-fertilizer formulas of one device, loading them from the API the first time the
 * page appears and again whenever IsDataReUpdate has been set. Each formula fills both the bound
 * list and a parallel list of names. The detail and add pages receive the device id, this page and
 * that same names list, so they share the instance this page clears and refills.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Serve;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.PeiFang
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PeiFangSettingPage : ContentPage, IDataUpdatable
    {
        /// <summary>
        /// Stays 0 until the first load attempt finishes, then becomes 1 and stays there.
        /// </summary>
        private int m_dataLoad;
        public bool IsDataReUpdate { get; set; }
        public ObservableCollection<Formula> m_dataList =
            new ObservableCollection<Formula>();

        private int m_deviceId;
        List<string> m_formulaNames = new List<string>();

        public PeiFangSettingPage(int devId)
        {
            InitializeComponent();
            m_deviceId = devId;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // A reload happens on first appearance, or when IsDataReUpdate was set while the page
            // was hidden.
            if (m_dataLoad == 0 || IsDataReUpdate)
            {
                await RequestFormulaData(m_deviceId);
                // Runs even after a failed request, because RequestFormulaData catches its own
                // exceptions.
                var state = global::System.Threading.Interlocked.CompareExchange(ref m_dataLoad, 1, 0);
                IsDataReUpdate = false;
            }
        }

        public async Task RequestFormulaData(int id)
        {
            try
            {
                // Clearing before the call means a failed or error response leaves both lists
                // empty.
                m_dataList.Clear();
                m_formulaNames.Clear();
                var res = await ApiClient.GetInstance().GetWaterFertilizerFormulasAsync(id);
                if (res.Status == 0)
                {
                    if (res.Result != null)
                    {
                        foreach (var item in res.Result)
                        {
                            m_dataList.Add(item);
                            m_formulaNames.Add(item.Name);
                        }
                        // Runs only when the status is 0 and the result is non-null.
                        lvw_peifang.ItemsSource = m_dataList;
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(res.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
        private void lvw_device_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var device = e.Item as Formula;
            if (device!=null)
            {
                Navigation.PushAsync(new PeiFangDetailPage(m_deviceId, device,  this,m_formulaNames));
            }
            // Clearing the selection lets the same row be tapped again.
            lvw_peifang.SelectedItem = null;
        }

        private void AddPeiFang_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new AddPeiFangPage(m_deviceId, this,m_formulaNames));
        }
    }
}
