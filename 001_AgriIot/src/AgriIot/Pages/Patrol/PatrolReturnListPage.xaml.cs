/*
 * Shows the patrol results reported for one patrol task and opens a detail page for a tapped
 * result. The constructor keeps the task and sets the title. OnAppearing fetches results filtered
 * by the task's Id, either on the first appearance or when IsDataReUpdate is set, and turns each
 * API record into a PatrolResultModel bound to the list. The m_dataLoad flag is shared by
 * OnAppearing and the back button, which resets it so a later appearance reloads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Serve;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Patrol
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PatrolReturnListPage : ContentPage, IDataUpdatable
    {
        /// <summary>
        /// Setting this to true forces a reload on the next OnAppearing, and it is cleared once
        /// that reload has run.
        /// </summary>
        public bool IsDataReUpdate { get; set; }

        List<PatrolResultModel> m_taskReturns = new List<PatrolResultModel>();

        /// <summary>
        /// Holds 0 until results have been loaded and 1 after a load, and is read and written with
        /// volatile operations.
        /// </summary>
        int m_dataLoad;
        PatrolTaskModel m_currentTask;

        public PatrolReturnListPage(PatrolTaskModel patrolTask)
        {
            InitializeComponent();
            m_currentTask = patrolTask;
            lbl_title.Text = patrolTask.TaskName;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // A load runs when nothing has been loaded yet or when a reload was requested.
            if (Thread.VolatileRead(ref m_dataLoad) == 0 || IsDataReUpdate)
            {
                await RequestPatrolTasks($"PatrolTaskId={m_currentTask.Id}");
                // The flag is set after the request returns even if it failed, because
                // RequestPatrolTasks catches every exception. A failed load is therefore not
                // retried until a reload is requested or the back button resets the flag.
                Thread.VolatileWrite(ref m_dataLoad, 1);
                IsDataReUpdate = false;
            }
        }

        async Task RequestPatrolTasks(string where)
        {
            try
            {
                m_taskReturns.Clear();

                List<PatrolResultModel> taskReturns = new List<PatrolResultModel>();
                // Clearing ItemsSource empties the list while the request runs. If the status is
                // nonzero or the call throws, the list stays empty.
                lvw_returns.ItemsSource = null;

                ArrayResult<IotPatrolResult> results = await ApiClient.GetInstance().GetFarmPatrolResultsAsync(where);
                // Only Status 0 binds results, and a null Result binds an empty list.
                if (results.Status == 0)
                {
                    if (results.Result != null)
                    {
                        foreach (IotPatrolResult result in results.Result)
                        {
                            PatrolResultModel model = new PatrolResultModel
                            {
                                Id = result.Id,
                                Describe = result.Describe,
                                LandId = result.LandId,
                                LandName = result.LandName,
                                PlantHeight = result.PlantHeight,
                                PlantWidth = result.PlantWidth,
                                LeafNum = result.LeafNum,
                                EmeRate = result.EmeRate,
                                User = result.User,
                                PatrolTaskId = result.PatrolTaskId,
                                CompanyId = result.CompanyId,
                                CreatedTime = result.CreatedTime,
                                Status = result.Status,
                                GrowId = result.GrowId,
                                GrowName = result.GrowName,
                                GroupPath = result.GroupPath
                            };
                            string imagePath = result.ImagePath;
                            // A record without images shows a bundled default image and leaves
                            // ImagePaths unset.
                            if (String.IsNullOrEmpty(imagePath))
                            {
                                model.ImagePathFirst = "task_default.png";
                            }
                            else
                            {
                                ObservableCollection<ConditionName> collection = new ObservableCollection<ConditionName>();
                                // ImagePath holds comma-separated paths. For example,
                                // "a.jpg,b.jpg" gives ImagePathFirst "a.jpg" and two ConditionName
                                // entries.
                                string[] paths = imagePath.Split(",");
                                for (int i = 0; i < paths.Length; i++)
                                {
                                    if (i == 0)
                                        model.ImagePathFirst = paths[i];
                                    collection.Add(new ConditionName
                                    {
                                        Name = paths[i]
                                    });
                                }

                                model.ImagePaths = collection;
                            }

                            taskReturns.Add(model);
                        }
                    }

                    lvw_returns.ItemsSource = taskReturns;
                }
            }
            catch
            {
                // Any exception, including one from the API call, shows a short network-error
                // alert instead of propagating.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
            // Resetting the flag makes the next appearance of this page instance reload its
            // results.
            Thread.VolatileWrite(ref m_dataLoad, 0);
        }

        private void ListTaskReturn_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is PatrolResultModel model)
                Navigation.PushAsync(new PatrolReturnDetailPage(model, m_currentTask.TaskName, this));

            // Clearing the selection lets the same row be tapped again. This raises ItemSelected
            // again with a null item, which the type check ignores.
            lvw_returns.SelectedItem = null;
        }
    }
}
