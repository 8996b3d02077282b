/*
 * Shows the selected planting's current growth period and its farm tasks, and lets the user switch
 * between plantings. Each time the page appears with its load flag cleared, it fetches all
 * plantings and makes the first one current. Loading then chains through the period and its tasks,
 * and each step updates the page's controls. The popup list reads the shared plant dictionary, and
 * choosing a plant reruns the period-and-tasks chain. The tap handler passes the stored period on
 * to the report page.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Pages.Home.Expert;
using AgriIot.Serve;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.AgriThing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AgriManagePage : ContentPage
    {
        /// <summary>
        /// Load flag: 0 means the plant list must be fetched on the next appearance, and 1 means it
        /// has been fetched. OnDisappearing sets it back to 0, so the page reloads every time it
        /// returns to view.
        /// </summary>
        private int m_dataLoad = 0;
        // 当前种植
        private Plant m_currentPlant = null;
        // 当前周期
        private CurrentPeriod m_currentPeriod = null;
        // 所有种植
        private ConcurrentDictionary<string, Plant> m_allPlantsDict = new ConcurrentDictionary<string, Plant>();
        // 当前任务
        private List<FarmTask> m_farmTasks = new List<FarmTask>();
        public AgriManagePage()
        {
            InitializeComponent();
            // Black at 0.7 alpha, used as a dimming layer behind the plant popup.
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);    
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            int dataLoad = global::System.Threading.Thread.VolatileRead(ref m_dataLoad);
            if (dataLoad == 0)
            {
                await RequestPlantsData();
                // The flag is set only after the whole load chain finishes, including when the
                // load failed.
                global::System.Threading.Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }


        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            global::System.Threading.Thread.VolatileWrite(ref m_dataLoad, 0);
        }

        // 请求父种植信息数据
        private async Task RequestPlantsData()
        {
            try
            {
                var res = await ApiClient.GetInstance().GetPlantsAsync("");
                if (res.Status == 0)
                {
                    var resultData = res.Result; 
                    if (resultData != null && resultData.Length > 0)
                    {
                        // The first plant is loaded as current before the dictionary is filled.
                        m_currentPlant = resultData[0];
                        await RequestCurrentPeriodData(m_currentPlant);
                        // The dictionary is keyed by Name and is never cleared. A plant whose name
                        // is already a key keeps the earlier entry, including entries from earlier
                        // loads.
                        foreach (var plant in resultData)   m_allPlantsDict.TryAdd(plant.Name, plant);
                        return;
                    }
                }
                else { DependencyService.Get<IMessage>().ShortAlert(res.Msg); }
            }
            catch { DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常"); }
        }

        // 请求当前种植的农场周期数据
        private async Task RequestCurrentPeriodData(Plant plant)
        {
            try
            {
                var res = await ApiClient.GetInstance().GetCurrentPeriodAsync(plant.Id);
                // A non-zero status leaves the previous period and tasks on screen and shows no
                // alert.
                if (res.Status == 0)
                {
                    var data = res.Result;
                    if (data != null)
                    {
                        m_currentPeriod = data;
                        grow_model.BindingContext = data;
                        lbl_crop.Text = plant.Name;
                        await RequestFarmTasksData(data.Id);
                    }
                    else
                    {
                        // No active period: the page clears the period, the tasks and the list
                        // height but still shows the plant's name.
                        m_currentPeriod = null;
                        grow_model.BindingContext = null;
                        lbl_crop.Text = plant.Name;
                        m_farmTasks.Clear();
                        lvw_tasks.ItemsSource = null;
                        lvw_tasks.HeightRequest = 0;
                    }
                }
            }
            catch { DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常"); }
        }

        // 请求农场农事活动数据
        private async Task RequestFarmTasksData(string periodId)
        {
            try
            {
                // Clearing first means any failure below leaves zero tasks, so the list height
                // becomes 0.
                m_farmTasks.Clear();
                var res = await ApiClient.GetInstance().GetFarmPeriodTasksAsync(periodId);
                if (res.Status == 0)
                {
                    var data = res.Result;
                    if (data != null && data.Length > 0)
                    {
                        m_farmTasks.AddRange(data);
                        // The same List instance is reassigned, so it is nulled first to make the
                        // ListView rebind.
                        lvw_tasks.ItemsSource = null;
                        lvw_tasks.ItemsSource = m_farmTasks;
                    }
                }
                else { DependencyService.Get<IMessage>().ShortAlert(res.Msg); }
            }
            catch { DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常"); }
            // This runs after every path, including the catch. Each row gets 210 units, so 3 tasks
            // give 630 and no tasks hide the list.
            lvw_tasks.HeightRequest = m_farmTasks.Count * 210;
        }

        // 返回按钮
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        // 隐藏父种植信息弹出菜单
        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowPlantsView(false);
        }

        // 显示/隐藏父种植信息
        private void ShowPlantsView(bool bShow)
        {
            bgStack.IsVisible = bShow;
            groupStack.IsVisible = bShow;
            groupView.IsVisible = bShow;
        }

        // 显示父种植信息
        private void Crop_Tapped(object sender, EventArgs e)
        {
            ShowPlantsView(true);
            plant_listview.ItemsSource = m_allPlantsDict.Values.ToList();
        }

        // 选中父种植
        private async void Plants_listView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ShowPlantsView(false);
            var plant = e.SelectedItem as Plant;
            if(plant != null)
            {
                m_currentPlant = plant;
                await RequestCurrentPeriodData(plant);
                // Clearing the selection lets the same plant be picked again. The selection event
                // this raises carries a null item, which the null check ignores.
                plant_listview.SelectedItem = null;
            }  
        }

        // 点击推广
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // The report page needs a period, so taps do nothing while no period is loaded.
            if (m_currentPeriod == null)
            {
                return;
            }
            Navigation.PushAsync(new TextReportPage(m_currentPeriod));
        }
    }
}
