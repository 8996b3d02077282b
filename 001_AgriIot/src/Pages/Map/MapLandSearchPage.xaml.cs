/*
 * A search page that fetches map lands from the API each time it appears and filters them by name
 * as the user types. Selecting a land opens a detail page for it. Each appearance clears the
 * selection, focuses the entry and reloads the shared m_mapLands list. Both the load and text
 * changes then rebuild the list view from Query over that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AgriIot.Api;
using AgriIot.Api.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Map
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapLandSearchPage : ContentPage
    {
        /// <summary>
        /// Set on the first back tap so that later taps do not pop again; it is never reset.
        /// </summary>
        private bool m_disposed = false;
        private List<IotMapLand> m_mapLands = new List<IotMapLand>();

        public MapLandSearchPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            lvwDevices.SelectedItem = null;
            entContent.Focus();
            await this.InitLandsMapAsync();
        }

        private async Task InitLandsMapAsync()
        {
            // Clearing first stops repeated appearances from duplicating lands; after a failed
            // call the list stays empty.
            m_mapLands.Clear();
            try
            {
                ArrayResult<IotMapLand> result = await ApiClient.GetInstance().GetMapViewLandsAsync("", -1);
                if (result.Status == 0 && result.Result != null)
                {
                    IotMapLand[] iotMapLands = result.Result;
                    if (iotMapLands != null && iotMapLands.Length > 0)
                    {
                        m_mapLands.AddRange(iotMapLands);
                    }

                    // The list view is cleared before the new snapshot is bound.
                    lvwDevices.ItemsSource = null;
                    // With empty entry text Query returns every land, so the full list shows after
                    // loading. Clearing the text later shows nothing instead.
                    lvwDevices.ItemsSource = Query(entContent.Text).ToList();
                }
            }
            catch
            {
                // Any exception from the request or binding ends here in a short alert.
                DependencyService.Get<AgriIot.Serve.IMessage>().ShortAlert("您的网络信号或网络异常");
            }
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        private void Enty_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(entContent.Text))
            {
                lvwDevices.ItemsSource = null;
                return;
            }

            lvwDevices.ItemsSource = null;
            lvwDevices.ItemsSource = Query(entContent.Text).ToList();
        }

        private void LvwDevices_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            object selecteItem = e.SelectedItem;
            if (selecteItem is IotMapLand iotMapLand)
            {
                Navigation.PushAsync(new LandsInfoPage(iotMapLand.Id, null));
            }
            // Resetting the selection lets the same land be tapped again. The resulting null
            // selection event fails the type check and does nothing.
            lvwDevices.SelectedItem = null;
        }

        private IEnumerable<IotMapLand> Query(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return m_mapLands;
            }

            // This is a case-sensitive substring match, so "Field" matches "North Field" but not
            // "field 2".
            return m_mapLands.Where(item => item.Name.Contains(text));
        }
    }
}
