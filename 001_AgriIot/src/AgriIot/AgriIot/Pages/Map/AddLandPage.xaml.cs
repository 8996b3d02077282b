/*
 * Collects a polygon of map points for a new plot of land from positions published under the
 * "location_return" message and shows them in a list. The constructor subscribes to that message.
 * Each message is marshalled to the main thread, rounded, given an address from a Gaode
 * reverse-geocode request when it lacks one, and appended to the list. Once at least three points
 * exist, they are serialized as a coordinate array and passed to AddLandsInfoPage. The back paths
 * and disappearing unsubscribe and stop location through StopLocation, and the disposed flag keeps
 * the page from being popped twice.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Serve;
using AgriIot.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Map
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddLandPage : ContentPage
    {
        /// <summary>
        /// Set once the page has unsubscribed and popped; later back actions and late location
        /// messages check it and do nothing.
        /// </summary>
        bool disposed;
        bool bloc;

        IDataUpdatable parentReload;
        /// <summary>
        /// The points in the order they were added, bound as the source of lvwData.
        /// </summary>
        List<Maplist> list = new List<Maplist>();

        public AddLandPage(IDataUpdatable dataUpdatable)
        {
            this.InitializeComponent();
            parentReload = dataUpdatable;
            AddNotify();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (parentReload.IsDataReUpdate)
            {
                if (!disposed)
                {
                    StopLocation();
                    // When the parent already asks for a reload, this page leaves at once rather
                    // than staying on screen.
                    parentReload.IsDataReUpdate = true;
                    Navigation.PopAsync();
                    disposed = true;
                }
                list.Clear();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            StopLocation();
        }

        void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                if (!disposed)
                {
                    StopLocation();
                    parentReload.IsDataReUpdate = true;
                    Navigation.PopAsync();
                    disposed = true;
                }
                list.Clear();
            }
        }

        protected override bool OnBackButtonPressed()
        {
            bool result;
            lock (this)
            {
                // Flags the parent for reload whether or not this press actually leaves the page.
                parentReload.IsDataReUpdate = true;
                list.Clear();
                if (!disposed)
                {
                    StopLocation();
                    disposed = true;
                }
                else
                {
                    // Returning true consumes the press, so an already-disposed page is not popped
                    // a second time.
                    result = true;
                    return result;
                }
            }
            return base.OnBackButtonPressed();
        }

        void AddNotify()
        {
            MessagingCenter.Subscribe<AddLandPage, Maplist>(this, "location_return", (sender, model) =>
            {
                // 运行在主线程上  
                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                {
                    if (!disposed)
                    {
                        await RefreshMapList(model);
                    }
                });
            });
        }

        void StopLocation()
        {
            MessagingCenter.Unsubscribe<AddLandPage, Maplist>(this, "location_return");
            if (bloc)
            {
                DependencyService.Get<ILocation>().StopLocation();
            }
        }

        void See_Tapped(object sender, EventArgs e)
        {
            if (list.Count == 0)
            {
                DependencyService.Get<IMessage>().ShortAlert("请添加区域");
                return;
            }
            else if(list.Count < 3)
            {
                DependencyService.Get<IMessage>().ShortAlert("坐标点不能少于3个");
                return;
            }
            // Longitude comes first in each pair, so three points give a string like
            // [[116.39748,39.90873],[116.4,39.91],[116.41,39.9]].
            string[] arr = new string[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                arr[i] = $"[{list[i].Lng.ToString()},{list[i].Lat.ToString()}]";
            }
            string coordinates = $"[{string.Join(",", arr)}]";
            Navigation.PushAsync(new AddLandsInfoPage(coordinates, parentReload));
        }

        void Clear_Tapped(object sender, EventArgs e)
        {
            list.Clear();
            // Setting the source to null empties the list view as well as the data.
            lvwData.ItemsSource = null;
        }

        void BtnLocStart_Tapped(object sender, EventArgs e)
        {
            if (!bloc)
            {
                DependencyService.Get<ILocation>().RequestPerssion(this);
            }
            else
            {
                bloc = true;
            }
        }

        async Task RefreshMapList(Maplist mapItem)
        {
            // Count is the 1-based position at the time of adding; it is not renumbered after a
            // removal.
            int count = list.Count + 1;
            // A latitude of exactly 0 is treated the same as a missing fix.
            if (mapItem != null && mapItem.Lat != 0)
            {
                // Rounds to five decimals by formatting and re-parsing, for example 39.9087654
                // becomes 39.90877.
                mapItem.Lat = Convert.ToDouble(string.Format("{0:N5}", mapItem.Lat));
                mapItem.Lng = Convert.ToDouble(string.Format("{0:N5}", mapItem.Lng));
                if (string.IsNullOrEmpty(mapItem.Address))
                {
                    mapItem.Address = await RequestGaodeAddress(mapItem.Lat, mapItem.Lng);
                }
                mapItem.Count = count;
                list.Add(mapItem);
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("定位失败，请稍后添加!");
                return;
            }
            // The same List instance is reassigned after a null so the list view re-reads the
            // changed contents.
            lvwData.ItemsSource = null;
            lvwData.ItemsSource = list;
        }

        void Remove_Tapped(object sender, EventArgs e)
        {
            // Assumes the tapped ImageButton sits two levels below its row's ViewCell; if the cast
            // fails, nothing is removed.
            ViewCell viewCell = (((sender as Xamarin.Forms.ImageButton).Parent.Parent) as Xamarin.Forms.ViewCell);
            if (viewCell != null)
            {
                var model = viewCell.BindingContext as Maplist;
                list.Remove(model);
                lvwData.ItemsSource = null;
                lvwData.ItemsSource = list;
                // Each row is taken as 50 units tall.
                lvwData.HeightRequest = list.Count * 50;
            }
        }

        #region 网络请求
        async Task<string> RequestGaodeAddress(double lat, double lng)
        {
            string address = "";
            try
            {
                GaodeMapLocationResult<RegeocodeModel> latLngAddress = await ApiClient.GetInstance().GetGaodeMapLocationAsync(lat, lng);
                // Status "1" marks a successful reply; any other status gives a fixed fallback
                // text instead of an address.
                if (latLngAddress.Status == "1")
                {
                    address = latLngAddress.Regeocode.Formatted_address;
                    if (string.IsNullOrEmpty(address))
                    {
                        address = "未解析到详细地址";
                    }
                }
                else
                {
                    address = "未定位到详细地址";
                }
            }
            catch (Exception)
            {
                // After a network or parsing failure, the empty address is returned and the point
                // is still added.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
            return address;
        }
        #endregion
    }
}
