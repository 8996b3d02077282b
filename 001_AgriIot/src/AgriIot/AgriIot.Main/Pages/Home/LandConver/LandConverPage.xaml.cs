/*
 * Shows land-transfer parcels on a map, with a popup list of town regions to pick from. The
 * constructor reads the town regions from an embedded JSON resource, and each appearance wires up
 * map land clicks. On the first appearance, or when IsDataReUpdate is set, it also fetches the
 * parcels from the API and draws them. A click index from the map picks a parcel from
 * m_listLandData and shows it in a brief info popup over a dimmed background. The town list and
 * the parcel popup share bgStack, so closing either one hides that background.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Serve;
using AgriIot.Views;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Map
{
    // 土地流转--地图附近列表
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LandConverPage : ContentPage, IDataUpdatable
    {
        /// <summary>
        /// Chosen from the clicked map index and bound to the brief info popup.
        /// </summary>
        private IotLandConver   m_currentSelectLand;                            // 当前选择的地块
        /// <summary>
        /// Selected town region: the first region after loading, or null once all towns are chosen.
        /// </summary>
        private IotLandConverRegion m_landConver;
        /// <summary>
        /// Set from outside to force a reload on the next OnAppearing; cleared after that reload.
        /// </summary>
        public bool IsDataReUpdate { get; set; }

        /// <summary>
        /// Parcels in API order; map click indexes point into this list, matching the array passed
        /// to MapViewDrawLandRegions.
        /// </summary>
        private readonly List<IotLandConver>            m_listLandData = new List<IotLandConver>();
        private List<IotLandConverRegion> m_listTownsData = new List<IotLandConverRegion>();

        private bool        m_disposed;
        /// <summary>
        /// 0 until the first load attempt finishes, then 1; read and written with volatile
        /// operations.
        /// </summary>
        private int         m_dataLoad;

        public LandConverPage()
        {
            InitializeComponent();
            // Black at alpha 0.7 behind the popups.
            this.bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);
            // Runs synchronously, so the town list is filled before the page appears.
            RequestTownDatasAsync();                        
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Removing before adding keeps a single subscription when the page appears repeatedly.
            this.main_mapView.MapLandClicked -= MapView_MapLandClicked;
            this.main_mapView.MapLandClicked += MapView_MapLandClicked;
            // RequestLandsAsync catches its own errors, so the flag becomes 1 even when the
            // request fails, and later appearances reload only if IsDataReUpdate is set.
            if (Thread.VolatileRead(ref m_dataLoad) == 0 || IsDataReUpdate)
            {
                await RequestLandsAsync();
                this.main_mapView.OnLocationStartOrNot(2);
                IsDataReUpdate = false;
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
            m_disposed = false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            this.main_mapView.MapLandClicked -= MapView_MapLandClicked;
            this.main_mapView.OnLocationStartOrNot(0);
            if (!m_disposed)
            {                
                m_disposed = true;
            }
        }
        // 返回
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
        // 请求村镇级别数据
        private void RequestTownDatasAsync()
        {
            try
            {
                m_listTownsData.Clear();

                // Loads the resource from the assembly holding App; if the name is not found the
                // stream is null, StreamReader throws, and the catch below handles it.
                var assembly = typeof(App).GetTypeInfo().Assembly;
                using (StreamReader reader = new StreamReader(assembly.GetManifestResourceStream("AgriIot.Audio.land.json")))
                {
                    string str = reader.ReadToEnd();

                    var result = DependencyService.Get<IDescriablize>().DeserializeObject<IotLandConverData>(str);
                    if (result != null)
                    {
                        var data = result.landData;
                        if (data != null && data.Length > 0)
                        {
                             m_landConver = data[0];
                            // Ids are 0-based array positions, so three regions get Ids 0, 1 and
                            // 2.
                            int id = 0;
                            foreach (var newData in data)
                            {
                                newData.Id = id;
                                m_listTownsData.Add(newData);
                                id++;
                            }
                        }
                    }
                }                
            }
            catch
            {
                // Any failure here, including a bad resource or a parse error, shows the network
                // alert.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        // 请求地块数据
        private async Task RequestLandsAsync()
        {
            try
            {
                var result = await ApiClient.GetInstance().GetLandConversAsync("1=1");
                // Only Status 0 with a non-null result replaces the list; otherwise the earlier
                // parcels and drawing stay.
                if (result != null && result.Status == 0)
                {
                    var serverData = result.Result;
                    if (serverData != null)
                    {
                        // Cleared only once new data has arrived, so the list always matches the
                        // last drawn set.
                        m_listLandData.Clear();
                        m_listLandData.AddRange(serverData);
                        this.main_mapView.MapViewDrawLandRegions(serverData);
                    }
                }
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void SelectTownGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // 关闭弹出列表
            this.ShowPopTownsView(false);
            // Null stands for all towns being selected.
            m_landConver = null;

            // 更换选择村镇为选择全部村镇
            lbl_crop.Text = "";

            // 显示全部村镇
            this.main_mapView.MapViewDrawTownRegions(m_listTownsData.ToArray());
        }

        // 选择村镇
        private void Plants_listView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // 关闭弹出列表
            this.ShowPopTownsView(false);
            var data = e.SelectedItem as IotLandConverRegion;
            if (data != null)
            {
                m_landConver = data;
                // 更换选择村镇为选择村镇
                lbl_crop.Text = m_landConver.landName;

                // 显示选择的村镇
                this.main_mapView.MapViewDrawTownRegions(new IotLandConverRegion[] { data });
            }
            // Clearing the selection lets the same item be chosen again; the resulting null
            // SelectedItem is skipped by the check above.
            this.GroupListView.SelectedItem = null;
        }

        private void MapView_MapLandClicked(object sender, MapClickedEventArgs e)
        {
            if (m_listLandData == null)
            {
                return;
            }
            UpdateSelectLandView(e.LandIndex);
        }

        private void MapView_MapSingleClicked(object sender, MapClickedEventArgs e)
        {
            // 点击地块
            if (m_listLandData == null)
            {
                return;
            }
            UpdateSelectLandView(e.LandIndex);
        }

        private void UpdateSelectLandView(int Index)
        {
            // With 5 parcels, index 5 or higher is ignored and the popup is not shown.
            if (Index >= m_listLandData.Count)
            {
                return;
            }

            m_currentSelectLand = m_listLandData[Index];
            // Shows the popup without hiding the town list, which may still be open.
            ShowSimpleLandView(true);
        }

        // 所有村镇点击
        private void AllTown_Tapped(object sender, EventArgs e)
        {
            // 显示所有村镇
            this.ShowPopTownsView(true);
            // The source is reassigned each time the list opens.
            this.GroupListView.ItemsSource = m_listTownsData;
        }

        #region 隐藏/显示弹出类表
        // 隐藏/显示 弹出类表
        private void ShowPopTownsView(bool bShow)
        {
            this.bgStack.IsVisible      =   bShow;
            this.groupStack.IsVisible   =   bShow;
            this.groupView.IsVisible    =   bShow;
        }

        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            this.bgStack.IsVisible      = false;
            this.groupStack.IsVisible   = false;
            this.groupView.IsVisible    = false;
            // Tapping the background closes both the town list and the parcel popup.
            this.land_pop_simple.IsVisible = false;
        }
        #endregion

        #region 简略信息相关
        // 关闭简要信息
        private void Del_ImageButton_Clicked(object sender, EventArgs e)
        {
            ShowSimpleLandView(false);
        }

        // 显示隐藏简要信息
        private void ShowSimpleLandView(bool show)
        {
            if (show)
            {
                if (m_currentSelectLand != null)
                {
                    // With no parcel selected, the popup keeps its previous binding.
                    this.land_pop_simple.BindingContext = m_currentSelectLand;
                }
                this.land_pop_simple.IsVisible = true;
                this.bgStack.IsVisible = true;
            }
            else
            {
                // Hiding closes every overlay, including the town list.
                this.bgStack.IsVisible = false;
                this.groupStack.IsVisible = false;
                this.groupView.IsVisible = false;
                this.land_pop_simple.IsVisible = false;
            }
        }
        #endregion        
    }
}
