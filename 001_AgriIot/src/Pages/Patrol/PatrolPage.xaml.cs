/*
 * Shows patrol tasks in two tabs: open tasks (server status not 2) and finished history (status
 * 2). OnAppearing binds a new PatrolViewModel and loads the selected tab through UpdateListView,
 * which calls RequestPatrolTasks with a server filter string. Each request replaces two shared
 * fields: m_currentWorking, which holds the first task with status 1, and m_patrolTasks, which
 * holds every other task. Tab changes reload from the server, while search only filters the cached
 * m_patrolTasks. Taps open a history or detail page, and the page passes itself to PatrolInfoPage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Serve;
using AgriIot.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Patrol
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PatrolPage : ContentPage, IDataUpdatable
    {
        /// <summary>
        /// Set to 1 once the first load has been started, and read with volatile access;
        /// OnAppearing uses it to avoid reloading each time the page reappears.
        /// </summary>
        private int m_dataLoad = 0;
        /// <summary>
        /// When true, the next OnAppearing reloads even after the first load, then resets this to
        /// false.
        /// </summary>
        public bool IsDataReUpdate { get; set; }
        private List<PatrolTaskModel> m_patrolTasks = new List<PatrolTaskModel>();
        /// <summary>
        /// Null when the latest request returned no task with status 1; this task is kept out of
        /// m_patrolTasks.
        /// </summary>
        private PatrolTaskModel m_currentWorking;
        public PatrolPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // On the first appearance m_dataLoad is 0, so the page loads; after that it returns
            // early unless IsDataReUpdate was set.
            if (!IsDataReUpdate && Thread.VolatileRead(ref m_dataLoad) != 0) return;
            // 更新默认绑定
            var model = new PatrolViewModel("任务列表", "历史任务");
            BindingContext = model;
            // UpdateListView is async void, so this returns before the request completes, and the
            // flag below is set whether or not the request succeeds.
            UpdateListView(model.CurrentSelectTypeId);
            Thread.VolatileWrite(ref m_dataLoad, 1);
            IsDataReUpdate = false;
        }

        private async Task RequestPatrolTasks(string where)
        {
            try
            {
                // Cleared before the await, so a failed or rejected request leaves no working task
                // while the list keeps its old items.
                m_currentWorking = null;
                var patrolTasks = new List<PatrolTaskModel>();
                var result = await ApiClient.GetInstance().GetFarmPatrolTaskAsync(where);
                // A non-zero status leaves m_patrolTasks and the list unchanged.
                if (result.Status == 0)
                {
                    var task = result.Result;
                    if (task != null)
                    {
                        PatrolTaskModel model;
                        foreach(var t in task)
                        {
                            model = new PatrolTaskModel()
                            {
                                Id = t.Id,
                                PeopleInfoId = t.PeopleInfoId,
                                PeopleInfoName = t.PeopleInfoName,
                                PersonCard = t.PersonCard,
                                WorkCard = t.WorkCard,
                                User = t.User,
                                LandIds = t.LandIds,
                                StartTime = t.StartTime,
                                EndTime = t.EndTime,
                                RealStartTime = t.RealStartTime,
                                RealEndTime = t.RealEndTime,
                                Status = t.Status,
                                TaskName = t.TaskName,
                                Describe = t.Describe,
                                GrowId = t.GrowId,
                                GrowName = t.GrowName,
                                CompanyId = t.CompanyId,
                                CreatedTime = t.CreatedTime,
                                Ignore = t.Ignore
                            };
                            // Only the first status-1 task becomes the working task; for statuses
                            // [1, 0, 1], the first task is the working task and the list holds the
                            // other two.
                            if (m_currentWorking == null && t.Status == 1)
                            {
                                m_currentWorking = model;
                            }
                            else
                            {
                                patrolTasks.Add(model);
                            }
                        }
                    }
                    m_patrolTasks = patrolTasks;
                    // Setting the source to null clears the old rows before the new list is
                    // assigned.
                    lvw_tasks.ItemsSource = null;
                    // Sizes the list to fit its rows exactly, e.g. 4 tasks with RowHeight 60 give
                    // 240.
                    lvw_tasks.HeightRequest = patrolTasks.Count * lvw_tasks.RowHeight;
                    lvw_tasks.ItemsSource = patrolTasks;
                }
            }
            catch
            {
                // Any exception, whether from the call or from mapping the results, shows the same
                // network alert.
                DependencyService.Get<IMessage>(DependencyFetchTarget.GlobalInstance).ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void collect_type_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(e.CurrentSelection.FirstOrDefault() is ConditionName item))
            {
                return;
            }
            if (!(BindingContext is PatrolViewModel model))
            {
                return;
            }
            // The selected item's Id is cast to the tab enum, and that tab is then reloaded from
            // the server.
            model.ChangeCollectionStatus((Task_Condition_TypeEnum)item.Id);
            UpdateListView(model.CurrentSelectTypeId);
        }

        private async void UpdateListView(Task_Condition_TypeEnum taskType)
        {
            switch (taskType)
            {
                case Task_Condition_TypeEnum.Task_Seg_First:
                    grid_working.IsVisible = true;
                    stack_history.IsVisible = false;
                    await RequestPatrolTasks("PatrolTask.Status != 2");
                    // Bound after the await so the grid shows the working task from this request;
                    // the history tab hides the grid and does not rebind it.
                    grid_working.BindingContext = m_currentWorking;
                    break;
                case Task_Condition_TypeEnum.Task_Seg_Second:
                    grid_working.IsVisible = false;
                    stack_history.IsVisible = true;
                    await RequestPatrolTasks("PatrolTask.Status = 2");
                    break;
                default:
                    break;
            }
        }

        private void ListTask_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (!(e.SelectedItem is PatrolTaskModel patrol))
            {
                return;
            }
            // Status 2 marks a finished task, which opens the read-only history page.
            if (patrol.Status == 2)
            {
                Navigation.PushAsync(new PatrolHistoryInfoPage(patrol));
            }
            else
            {
                Navigation.PushAsync(new PatrolInfoPage(patrol, this));
            }
            // Clearing the selection lets the same row raise ItemSelected again on the next tap.
            lvw_tasks.SelectedItem = null;
        }

        private void WorkingRecognizer_Tapped(object sender, EventArgs e)
        {
            // Null if the last request had no status-1 task, which is always so after loading the
            // history tab.
            if (m_currentWorking == null)
            {
                DependencyService.Get<IMessage>(DependencyFetchTarget.GlobalInstance).ShortAlert("无当前正在进行的任务信息");
                return;
            }
            Navigation.PushAsync(new PatrolInfoPage(m_currentWorking, this));
        }

        private void SearchRecognizer_Tapped(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(entry_search.Text))
            {
                DependencyService.Get<IMessage>(DependencyFetchTarget.GlobalInstance).ShortAlert("请输入要搜索的任务信息");
                return;
            }
            // 查询任务信息
            lvw_tasks.ItemsSource = null;
            // Filters only the cached tasks from the last request; the working task is never among
            // the results.
            lvw_tasks.ItemsSource = Query(entry_search.Text);
        }

        private IEnumerable<PatrolTaskModel> Query(string text)
        {
            // The match is case-sensitive; a null Describe, GrowName or User simply does not
            // match.
            return m_patrolTasks.Where(item =>
                item.TaskName.Contains(text) ||
                (item.Describe?.Contains(text) ?? false) ||
                (item.GrowName?.Contains(text) ?? false) ||
                item.PeopleInfoName.Contains(text) ||
                (item.User?.Contains(text) ?? false));
        }
    }
}
