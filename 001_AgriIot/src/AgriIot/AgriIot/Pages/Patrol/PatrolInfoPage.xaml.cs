/*
 * Shows one patrol task and lets the user start it or go on to report on it. Each time the page
 * appears, it first refetches the task's times and status from the server if the parent's reload
 * flag is set. It then binds the task and resolves its comma-separated land ids into names and
 * land objects. Last, it sets the Start and End buttons from the status. Starting the task sets
 * that same reload flag and writes status 1 and a start time to the server. Exceptions in each
 * request are caught and shown as a fixed short network alert.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AgriIot.Serve;
using AgriIot.DataLogic;
using AgriIot.Api;
using AgriIot.Api.Models;

namespace AgriIot.Pages.Patrol
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PatrolInfoPage : ContentPage
    {
        /// <summary>
        /// The task that is shown and bound; the refresh and the land lookup change this same
        /// object in place rather than replacing it.
        /// </summary>
        PatrolTaskModel m_patrolTask = null;
        /// <summary>
        /// Shared with the page that opened this one; its IsDataReUpdate flag decides whether
        /// OnAppearing refetches the task.
        /// </summary>
        IDataUpdatable m_parentUpdate = null;

        public PatrolInfoPage(PatrolTaskModel patrolTask, IDataUpdatable dataUpdatable)
        {
            InitializeComponent();

            m_patrolTask = patrolTask;
            m_parentUpdate = dataUpdatable;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The refresh is awaited before BindingContext is set, so the first binding pass
            // already sees the updated times and status.
            if (m_parentUpdate.IsDataReUpdate)
            {
                await RequestPatrolTasks($"PatrolTask.Id={m_patrolTask.Id}");
            }

            BindingContext = m_patrolTask;

            await RequestPatrolTaskLand();
            // Runs after the land lookup, with the status as it stands after any refresh.
            UpdateButtonStatus(m_patrolTask.Status);
        }

        async global::System.Threading.Tasks.Task RequestPatrolTasks(string where)
        {
            try
            {
                // The filter narrows the query to this task's id, but the result is still an
                // array, so the matching element is found by comparing Id.
                ArrayResult<IotPatrolTask> arrResult = await ApiClient.GetInstance().GetFarmPatrolTaskAsync(where);
                if (arrResult.Status == 0)
                {
                    IotPatrolTask[] patrolTasks = arrResult.Result;
                    if (patrolTasks != null)
                    {
                        foreach (IotPatrolTask patrolTask in patrolTasks)
                        {
                            if (m_patrolTask.Id == patrolTask.Id)
                            {
                                // Only the start time, end time and status are copied; the other
                                // task fields keep their local values.
                                m_patrolTask.StartTime = patrolTask.StartTime;
                                m_patrolTask.EndTime = patrolTask.EndTime;
                                m_patrolTask.Status = patrolTask.Status;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        async global::System.Threading.Tasks.Task RequestPatrolTaskStart()
        {
            try
            {
                // Status 1 is written first, and the buttons switch to End-only once it succeeds,
                // even if recording the start time below then fails.
                Result result = await ApiClient.GetInstance().PutFarmPatrolTaskStatusAsync(m_patrolTask.Id, 1);
                if (result.Status == 0)
                {
                    UpdateButtonStatus(1);

                    // The start time is the device's local time, formatted as text.
                    Result result_1 = await ApiClient.GetInstance().PutFarmPatrolTaskRealStartTimeAsync(m_patrolTask.Id, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    if (result_1.Status != 0)
                    {
                        DependencyService.Get<IMessage>().ShortAlert(result_1.Msg);
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        async global::System.Threading.Tasks.Task RequestPatrolTaskLand()
        {
            try
            {
                List<IotMapLand> iotlands = new List<IotMapLand>();
                string landNames = "";

                // For LandIds "3,8" this makes two GetLandByIdAsync calls, one after another, in
                // list order.
                string[] arr = m_patrolTask.LandIds.Split(",");
                if (arr != null && arr.Length > 0)
                {
                    int index = 0;
                    foreach (string id in arr)
                    {
                        EntityResult<IotLandDetail> entityResult = await ApiClient.GetInstance().GetLandByIdAsync(id);
                        // An id whose lookup returns a non-zero status or no entity adds no name
                        // or land, but index still advances for it.
                        if (entityResult.Status == 0)
                        {
                            if (entityResult.Result != null)
                            {
                                IotLandDetail land = entityResult.Result;
                                IotMapLand mapland = new IotMapLand()
                                {
                                    Id = id,
                                    Name = land.Name,
                                    Region = land.Region,
                                    GroupPath = land.GroupPath
                                };
                                iotlands.Add(mapland);

                                landNames += land.Name;
                                // Whether a comma follows depends on the position in arr, not on
                                // how many names were added; with "3,8" and both lands found, the
                                // text is "A,B".
                                if (index < arr.Length - 1)
                                {
                                    landNames += ",";
                                }
                            }
                        }
                        index++;
                    }
                }

                // Reached only if no lookup threw; an exception leaves the label and the task's
                // land fields as they were.
                lbl_enclosure.Text = landNames;
                m_patrolTask.LandNames = landNames;
                m_patrolTask.LandInputs = iotlands;
            }
            catch (Exception ex)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        void UpdateButtonStatus(int status)
        {
            switch (status)
            {
                // Status 0 enables only Start and status 1 enables only End; any other value
                // leaves both buttons unchanged.
                case 0:
                    btn_start.IsEnabled = true;
                    btn_end.IsEnabled = false;
                    break;
                case 1:
                    btn_start.IsEnabled = false;
                    btn_end.IsEnabled = true;
                    break;
            }
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        async void Start_Clicked(object sender, EventArgs e)
        {
            if (m_parentUpdate != null)
            {
                // The flag is set before the request, so the task is refetched the next time the
                // page appears, even if starting fails.
                m_parentUpdate.IsDataReUpdate = true;
            }

            await RequestPatrolTaskStart();
        }

        void End_Clicked(object sender, EventArgs e)
        {
            // Ending happens on PatrolReturnPage, which receives the same task object.
            Navigation.PushAsync(new PatrolReturnPage(m_patrolTask));
        }

        private void IbtnMore_Click(object sender, EventArgs e)
        {
            // Opens PatrolReturnListPage for this task.
            Navigation.PushAsync(new PatrolReturnListPage(m_patrolTask));
        }
    }
}
