/*
 * Shows a device's water-fertilizer usage history for a chosen date range, as either valve
 * statistics or program statistics, with the total flow next to the list. The constructor fills
 * the two statistic types and sets a default three-day range. Showing the page, changing a date or
 * pressing the button all go through RequestStatistics, which picks the query by the selected
 * index. Both queries clear and refill one shared list, then rebind it on the main thread. A
 * volatile flag marks when the current appearance has finished loading, so date changes before
 * that point send no request.
 */
#pragma warning disable CS0105
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AgriIot.Api;
using AgriIot.Common;
using AgriIot.DataLogic;
using AgriIot.Serve;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AgriIot.Api.Models;
using System.Linq;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Statistic
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DRANORODataStatisticPage : ContentPage, IDataUpdatable
    {
        public DRANORODataStatisticPage(int devId)
        {
            InitializeComponent();
            m_deviceId = devId;
            // Keys 0 and 1 match the case labels in RequestStatistics and the row order of the
            // type picker.
            m_modelDict.TryAdd(0, new ConditionName { Id = 0, Name = "阀门统计" });
            m_modelDict.TryAdd(1, new ConditionName { Id = 1, Name = "程序统计" });
            // DatePicker.Date is date-only, so the default range runs from three days ago to
            // today, both whole days.
            start_day.Date = DateTime.Now.AddDays(-3);
            end_day.Date = DateTime.Now;
        }
        #region 实现 IDataUpdatable 接口
        public bool IsDataReUpdate { get; set; }
        #endregion
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // OnDisappearing sets the flag back to 0, so each return to the page reloads.
            // IsDataReUpdate also forces a reload when the flag is still set.
            if (Thread.VolatileRead(ref m_dataLoad) == 0 || IsDataReUpdate)
            {
                UpdateSelectModel(m_selectIndex);
                await RequestStatistics(m_selectIndex);
                // The flag is set only after the await finishes, so date changes during the first
                // load are ignored by date_DateSelected.
                Thread.VolatileWrite(ref m_dataLoad, 1);
                IsDataReUpdate = false;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Thread.VolatileWrite(ref m_dataLoad, 0);
        }

        async void date_DateSelected(object sender, Xamarin.Forms.DateChangedEventArgs e)
        {
            // Skips requests until OnAppearing has finished its load, such as date changes made
            // while the page is still loading.
            if (Thread.VolatileRead(ref m_dataLoad) == 0) return;
            await RequestStatistics(m_selectIndex);
        }

        void IbtnBack_Click(object sender, EventArgs e)
        {
            // The lock and m_disposed flag make sure only the first back tap pops the page. Later
            // taps do nothing because the flag is never cleared.
            lock (this)
            {
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        public async Task GetValveStatistics()
        {
            try
            {
                var startTimeDay = start_day.Date;
                var endTimeDay = end_day.Date;
                // Equal dates pass, so a one-day range is allowed. Only a start after the end is
                // rejected, and then no request is made.
                if (startTimeDay.CompareTo(endTimeDay) > 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("开始时间不能大于结束时间");
                    return;
                }
                // The list is cleared before the await, so a failed or rejected request leaves it
                // empty, while the list view may still show the earlier binding.
                m_modelDataList.Clear();
                var obj = await ApiClient.GetInstance().GetWaterFertilizerStatisticValveAsync(m_deviceId, startTimeDay.ToString("yyyy-MM-dd"), endTimeDay.ToString("yyyy-MM-dd"));
                if (obj.Status == 0)
                {
                    if (obj.Result != null)
                    {
                        // Valve rows fill only the display fields. Id keeps its default value.
                        DRANOROValveStatistic[] ms = obj.Result;
                        var sum = 0.0;
                        foreach (var item in ms)
                        {
                            DRANOROProgramStatisticModel m = new DRANOROProgramStatisticModel
                            {
                                Name = item.Name,
                                StartTime = item.StartTime,
                                EndTime = item.EndTime,
                                Span = item.Span,
                                Flow = item.Flow,
                            };
                            // Example: flows 1.24 and 2.0 sum to 3.24, which the F1 format shows
                            // as "3.2".
                            sum += item.Flow;
                            m_modelDataList.Add(m);
                        }
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            lbl_Sum.Text = $"{sum:F1}";
                            // The same list instance is reused, so setting it again would not
                            // count as a change. Clearing the source first makes the list view
                            // read the new rows.
                            lv_statistic.ItemsSource = null;
                            lv_statistic.ItemsSource = m_modelDataList;
                        });
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(obj.Msg);
                }
            }
            catch (Exception)
            {
                // Every exception, including a failed request, is reported as a network problem.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }

        }


        public async Task GetProgramStatistics()
        {
            try
            {
                var startTimeDay = start_day.Date;
                var endTimeDay = end_day.Date;
                if (startTimeDay.CompareTo(endTimeDay) > 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("开始时间不能大于结束时间");
                    return;
                }
                m_modelDataList.Clear();
                var obj = await ApiClient.GetInstance().GetWaterFertilizerStatisticProgramAsync(m_deviceId, startTimeDay.ToString("yyyy-MM-dd"), endTimeDay.ToString("yyyy-MM-dd"));
                if (obj.Status == 0)
                {
                    if (obj.Result != null)
                    {
                        DRANOROProgramStatistic[] ms = obj.Result;
                        var sum = 0.0;
                        foreach (var item in ms)
                        {
                            DRANOROProgramStatisticModel m = new DRANOROProgramStatisticModel
                            {
                                Id = item.Id,
                                Name = item.Name,
                                StartTime = item.StartTime,
                                EndTime = item.EndTime,
                                Span = item.Span,
                                Flow = item.Flow,
                                IrrigateMode = item.IrrigateMode,
                                StopReason = item.StopReason,
                                DesignFlow = item.DesignFlow,
                                Humidity = item.Humidity,
                            };
                            sum += item.Flow;
                            m_modelDataList.Add(m);
                        }
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            lbl_Sum.Text = $"{sum:F1}";
                            lv_statistic.ItemsSource = null;
                            lv_statistic.ItemsSource = m_modelDataList;
                        });
                    }
                }
                else
                {
                    // Status -2 means the login has expired. The user is told, the cached login
                    // flag is cleared and the navigation stack returns to the root page.
                    if (obj.Status == -2)
                    {
                        await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
                        CommonCache.GetInstance().Islogin = false;
                        await Navigation.PopToRootAsync();
                        return;
                    }
                    DependencyService.Get<IMessage>().ShortAlert(obj.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }

        }

        void lv_trigger_ItemSelected(object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            var m = e.SelectedItem as DRANOROProgramStatisticModel;
            if (m != null)
            {
                // Opens the run records for the tapped row, identified by the device and the row's
                // Id.
                Navigation.PushAsync(new DRANOROProgramRecordPage(m_deviceId, m.Id));
            }
            // Clearing the selection lets the same row be tapped again. It fires this handler once
            // more with a null item, which the check above skips.
            lv_statistic.SelectedItem = null;
        }

        void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowConditionDataView(false);
        }

        void entry_Focused(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            // Sorting by key makes the tapped ItemIndex equal the dictionary key, so 0 selects
            // valves and 1 selects programs.
            type_listview.ItemsSource = m_modelDict.OrderBy(o => o.Key).ToDictionary(o => o.Key, o => o.Value).Select(p => p.Value).ToList();
            ShowConditionDataView(true);
        }
        private void ShowConditionDataView(bool show)
        {
            // Hides the keyboard in both cases, because the type field takes focus to open the
            // picker.
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            if (show)
            {
                bgStack.IsVisible = true;
                typeStack.IsVisible = true;
                groupView.IsVisible = true;
            }
            else
            {
                bgStack.IsVisible = false;
                typeStack.IsVisible = false;
                groupView.IsVisible = false;
            }
        }

        void type_listview_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            ShowConditionDataView(false);
            // Only the mode and label change here. New data is loaded by the button or a date
            // change.
            m_selectIndex = e.ItemIndex;
            UpdateSelectModel(m_selectIndex);
        }
        private void UpdateSelectModel(int typeIndex)
        {
            // A negative index leaves the label and list as they are.
            if (typeIndex >= 0)
            {
                m_modelDict.TryGetValue(typeIndex, out ConditionName typeModel);
                if (typeModel != null)
                {
                    type_entry.Text = typeModel.Name;
                }
                // Unbinds the old rows so results of the previous type are not shown under the new
                // label.
                lv_statistic.ItemsSource = null;
            }
        }

        async void BtnSave_Clicked(object sender, EventArgs e)
        {
            await RequestStatistics(m_selectIndex);
        }
        private async Task RequestStatistics(int typeIndex)
        {
            // Any index other than 0 or 1 sends no request.
            switch (typeIndex)
            {
                case 0://阀门统计
                    await GetValveStatistics();
                    break;
                case 1://程序统计
                    await GetProgramStatistics();
                    break;

            }
        }
        /// <summary>
        /// Shared by both queries and bound to the list view. Each query clears and refills it.
        /// </summary>
        private List<DRANOROProgramStatisticModel> m_modelDataList = new List<DRANOROProgramStatisticModel>();
        /// <summary>
        /// Maps a picker index to the type name shown in the entry.
        /// </summary>
        private ConcurrentDictionary<int, ConditionName> m_modelDict = new ConcurrentDictionary<int, ConditionName>();
        private int m_deviceId;
        /// <summary>
        /// 0 until the current appearance has finished loading, then 1. Read and written with
        /// volatile calls.
        /// </summary>
        private int m_dataLoad;
        private bool m_disposed;
        /// <summary>
        /// Starts at 0, so the first load shows valve statistics.
        /// </summary>
        private int m_selectIndex;
    }
}
