/*
 * Shows the history of one patrol task in two switchable sections: a list of submitted patrol
 * results and an info grid with the task's land names. On its first appearance the page builds a
 * PatrolViewModel as binding context and loads whichever section that view model has selected.
 * Later appearances reuse what is already shown. A selection in the type collection switches
 * sections through UpdateListView, which either fetches results filtered by task id or resolves
 * the task's land ids into names. Land details fetched along the way are kept in m_lands and
 * handed to the map page, and any failure in either request ends in a short alert.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Serve;
using AgriIot.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Patrol
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PatrolHistoryInfoPage : ContentPage, IDataUpdatable
    {
        /// <summary>
        /// Stays 0 until the first OnAppearing has set up the view model, then 1, so returning from
        /// pushed pages doesn't rebuild the view model or reload data.
        /// </summary>
        private int m_dataLoad;
        private PatrolTaskModel m_currentTask;
        private List<PatrolResultModel> m_taskReturns = new List<PatrolResultModel>();
        /// <summary>
        /// Filled by RequestPatrolTaskLand and later passed to PatrolAMapViewPage; entries are
        /// appended, never cleared.
        /// </summary>
        private List<IotLandDetail> m_lands = new List<IotLandDetail>();

        public bool IsDataReUpdate { get; set; }


        public PatrolHistoryInfoPage(PatrolTaskModel patrolTask)
        {
            InitializeComponent();
            m_currentTask = patrolTask;
            lbl_title.Text = patrolTask.TaskName;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                PatrolViewModel viewModel = new PatrolViewModel("任务反馈", "任务信息");
                BindingContext = viewModel;
                // UpdateListView is async void, so this call returns before the request finishes
                // and the flag below is set while data may still be loading.
                UpdateListView(viewModel.CurrentSelectTypeId);
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        private async Task RequestPatrolTasks(string where)
        {
            try
            {
                m_taskReturns.Clear();
                List<PatrolResultModel> taskReturns = new List<PatrolResultModel>();
                // Detaching the source up front means the list stays empty if the status is
                // non-zero or the request throws.
                lvw_returns.ItemsSource = null;

                // where is a filter string built in UpdateListView, for example "PatrolTaskId=42".
                ArrayResult<IotPatrolResult> result = await ApiClient.GetInstance().GetFarmPatrolResultsAsync(where);
                if (result.Status == 0)
                {
                    IotPatrolResult[] results = result.Result;
                    if (results != null)
                    {
                        foreach (IotPatrolResult iot in results)
                        {
                            PatrolResultModel patrol = new PatrolResultModel()
                            {
                                Id = iot.Id,
                                Describe = iot.Describe,
                                LandId = iot.LandId,
                                LandName = iot.LandName,
                                PlantHeight = iot.PlantHeight,
                                PlantWidth = iot.PlantWidth,
                                LeafNum = iot.LeafNum,
                                EmeRate = iot.EmeRate,
                                User = iot.User,
                                PatrolTaskId = iot.PatrolTaskId,
                                CompanyId = iot.CompanyId,
                                CreatedTime = iot.CreatedTime,
                                Status = iot.Status,
                                GrowId = iot.GrowId,
                                GrowName = iot.GrowName,
                                GroupPath = iot.GroupPath
                            };

                            // ImagePath holds comma-separated paths: "a.jpg,b.jpg" gives
                            // ImagePathFirst "a.jpg" and two ImagePaths entries, while null or
                            // empty uses the placeholder image and leaves ImagePaths unset.
                            string paths = iot.ImagePath;
                            if (string.IsNullOrEmpty(paths))
                            {
                                patrol.ImagePathFirst = "task_default.png";
                            }
                            else
                            {
                                ObservableCollection<ConditionName> imageNames = new ObservableCollection<ConditionName>();
                                string[] arr = paths.Split(",");
                                for (int i = 0; i < arr.Length; i++)
                                {
                                    if (i == 0)
                                    {
                                        patrol.ImagePathFirst = arr[i];
                                    }
                                    imageNames.Add(new ConditionName() { Name = arr[i] });
                                }
                                patrol.ImagePaths = imageNames;
                            }
                            taskReturns.Add(patrol);
                        }
                    }
                    // Assigned once after every item is mapped; a null result array still yields
                    // an empty list here.
                    lvw_returns.ItemsSource = taskReturns;
                }
            }
            catch
            {
                // Any exception from the call or the mapping lands here, leaving the list cleared.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }            
        }

        private async Task RequestPatrolTaskLand() 
        {
            try
            {
                string landNames = "";
                // Each id is requested in turn, one await at a time, so "3,7" makes two sequential
                // calls.
                string[] ids = m_currentTask.LandIds.Split(",");
                if (ids != null && ids.Length > 0)
                {
                    int i = 0;
                    foreach (string id in ids)
                    {
                        EntityResult<IotLandDetail> result = await ApiClient.GetInstance().GetLandByIdAsync(id);
                        if (result.Status == 0)
                        {
                            IotLandDetail iotLand = result.Result;
                            if (iotLand != null)
                            {
                                m_lands.Add(iotLand);
                                landNames += iotLand.Name;
                                // The comma depends on the id's position in ids rather than on how
                                // many lands were found, so ids "3,7" with both found give
                                // "Name3,Name7".
                                if (i < ids.Length - 1)
                                {
                                    landNames += ",";
                                }
                            }
                        }
                        // Advances for every id, found or not, so it always matches the id's
                        // position in ids.
                        i++;
                    }
                }
                // Storing the names on the task makes later visits to the info section take the
                // else branch in UpdateListView instead of requesting again.
                m_currentTask.LandNames = landNames;
                lbl_land.Text = landNames;
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }            
        }

        private void collect_type_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ConditionName conditionName = e.CurrentSelection.FirstOrDefault() as ConditionName;
            if (conditionName != null)
            {
                PatrolViewModel viewModel = BindingContext as PatrolViewModel;
                if (viewModel != null)
                {
                    // The Id is cast to the enum, and the view model then exposes the chosen
                    // section through CurrentSelectTypeId.
                    viewModel.ChangeCollectionStatus((Task_Condition_TypeEnum)conditionName.Id);
                    UpdateListView(viewModel.CurrentSelectTypeId);
                }                    
            }
        }

        /// <summary>
        /// Only the two segment values do anything; any other enum value leaves visibility and data
        /// unchanged.
        /// </summary>
        private async void UpdateListView(Task_Condition_TypeEnum taskType) 
        {
            switch (taskType)
            {
                case Task_Condition_TypeEnum.Task_Seg_First:
                    lvw_returns.IsVisible = true;
                    grid_info.IsVisible = false;
                    // Results are fetched again each time this section is selected.
                    await RequestPatrolTasks($"PatrolTaskId={m_currentTask.Id}");
                    break;
                case Task_Condition_TypeEnum.Task_Seg_Second:
                    lvw_returns.IsVisible = false;
                    grid_info.IsVisible = true;
                    if (!string.IsNullOrEmpty(m_currentTask.LandIds) && string.IsNullOrEmpty(m_currentTask.LandNames))
                    {
                        await RequestPatrolTaskLand(); //当缺少Name的地块，进行二次查找
                    }
                    else
                    {
                        lbl_land.Text = m_currentTask.LandNames;  //已经有地块名称
                    }
                    // Set after the land lookup, so the grid binds to the task once LandNames has
                    // been filled in.
                    grid_info.BindingContext = m_currentTask;
                    break;
            }
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private async void ImageButton_Clicked(object sender, EventArgs e)
        {
            // Lands are fetched on demand if the info section hasn't loaded them yet; if that
            // fetch fails, the map page receives whatever m_lands holds, possibly nothing.
            if (m_lands.Count == 0 && !string.IsNullOrEmpty(m_currentTask.LandIds))
            {
                await RequestPatrolTaskLand();
            }
            if (m_lands != null)
            {
                Navigation.PushAsync(new PatrolAMapViewPage(m_lands));
            }
        }

        private void ListTaskReturn_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is PatrolResultModel patrolReturn)
            {
                Navigation.PushAsync(new PatrolReturnDetailPage(patrolReturn, m_currentTask.TaskName,this));
            }

            // Clearing the selection lets the same row be tapped again, and the null selection
            // this raises is ignored by the type check above.
            lvw_returns.SelectedItem = null; //恢复已选项
        }
    }
}
