/*
 * Shows a filterable history of alarm records fetched from the API and opens a handling or detail
 * page for the record picked. The date pickers, keyword entry and two popup-chosen filters
 * (category and level) feed UpdateAlarmData, which queries the API, copies each result into an
 * AlarmDataModel with reformatted time strings, and then either binds the list or shows a no-data
 * label. Data loads on the first appearance, and again whenever the parent IDataUpdatable reports
 * IsDataReUpdate. A single popup list serves both filters, and m_isLevel records which filter
 * opened it so the selection handlers know which field to set.
 */
using AgriIot.Api;
using AgriIot.Common;
using AgriIot.DataLogic;
using AgriIot.Serve;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Alarm
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlarmHistoryPage : ContentPage
    {
        #region Fileds
        /// <summary>
        /// Set true in the constructor so the first OnAppearing loads data even when the parent
        /// flag is false. It is cleared only after that first load finishes.
        /// </summary>
        private bool m_firstLoad = false;
        /// <summary>
        /// Once the back button has popped the page, this flag stops any later tap from popping it
        /// again.
        /// </summary>
        private bool m_disposed = false;
        /// <summary>
        /// Null means no category filter, which UpdateAlarmData sends to the API as -1.
        /// m_selectLevel follows the same rule.
        /// </summary>
        private ConditionName m_selectCategory;
        private ConditionName m_selectLevel;
        /// <summary>
        /// True when the shared popup was opened for level and false when it was opened for
        /// category. DataType_listView_ItemSelected and AllGroup_Tapped read it.
        /// </summary>
        private bool m_isLevel;
        /// <summary>
        /// This object is also handed to AlarmHandlePage, so work done there can mark this page for
        /// reload when it reappears.
        /// </summary>
        private IDataUpdatable m_parentReload;
        #endregion

        #region Contructors
        public AlarmHistoryPage(IDataUpdatable dataUpdatable)
        {
            InitializeComponent();
            // Only the start picker is moved, to seven days before now. The end picker keeps its
            // initial value.
            dpStartDate.Date = DateTime.Now.AddDays(-7);
            m_parentReload = dataUpdatable;
            m_firstLoad = true;
        }
        #endregion

        #region Overrides
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (m_firstLoad || m_parentReload.IsDataReUpdate)
            {
                // Automatic loads always use an empty keyword but keep whatever category and level
                // filters are currently selected.
                await UpdateAlarmData(dpStartDate.Date.ToString("yyyy-MM-dd"), dpEndDate.Date.ToString("yyyy-MM-dd"), "");
                m_firstLoad = false;
            }
        }
        #endregion

        #region Private Methods
        private async Task UpdateAlarmData(string start, string end, string key)
        {
            try
            {
                int icategory = -1;
                if (m_selectCategory != null)
                {
                    icategory = m_selectCategory.Id;
                }
                int ilevel = -1;
                if (m_selectLevel != null)
                {
                    ilevel = m_selectLevel.Id;
                }
                List<AlarmDataModel> datas = new List<AlarmDataModel>();
                // The first call asks for page 1 with a page size of 10, and it also reports
                // RecordCount. For example, if RecordCount is 37, a second call fetches page 1
                // with a size of 37, which gets every record at once. If RecordCount is 8, the
                // items from this first call are used directly.
                var rmodel = await ApiClient.GetInstance().GetAlarmHistAsync(1, 10, start, end, ilevel, icategory, key);
                if (rmodel.Status == 0)
                {
                    if (rmodel.RecordCount > 10)
                    {
                        // If this second call fails (nonzero Status), datas stays empty and the
                        // no-data label is shown without an alert.
                        var rmodel1 = await ApiClient.GetInstance().GetAlarmHistAsync(1, rmodel.RecordCount, start, end, ilevel, icategory, key);
                        if (rmodel1.Status == 0)
                        {
                            foreach (var item in rmodel1.Result)
                            {
                                // Both timestamps are parsed and rewritten as "yyyy-MM-dd
                                // HH:mm:ss". All other fields are copied unchanged.
                                AlarmDataModel model = new AlarmDataModel
                                {
                                    Id = item.Id,
                                    Name = item.Name,
                                    AlarmTime = Convert.ToDateTime(item.AlarmTime).ToString("yyyy-MM-dd HH:mm:ss"),
                                    Category = item.Category,
                                    Type = item.Type,
                                    Level = item.Level,
                                    Source = item.Source,
                                    Content = item.Content,
                                    Status = item.Status,
                                    HandleTime = item.HandleTime,
                                    GradeScore = item.GradeScore,
                                    AckTime = Convert.ToDateTime(item.AckTime).ToString("yyyy-MM-dd HH:mm:ss")
                                };
                                datas.Add(model);
                            }
                        }
                    }
                    else
                    {
                        foreach (var item in rmodel.Result)
                        {
                            AlarmDataModel model = new AlarmDataModel
                            {
                                Id = item.Id,
                                Name = item.Name,
                                AlarmTime = Convert.ToDateTime(item.AlarmTime).ToString("yyyy-MM-dd HH:mm:ss"),
                                Category = item.Category,
                                Type = item.Type,
                                Level = item.Level,
                                Source = item.Source,
                                Content = item.Content,
                                Status = item.Status,
                                HandleTime = item.HandleTime,
                                GradeScore = item.GradeScore,
                                AckTime = Convert.ToDateTime(item.AckTime).ToString("yyyy-MM-dd HH:mm:ss")
                            };
                            datas.Add(model);
                        }
                    }
                    // When the result is empty, the list is hidden but its ItemsSource is left as
                    // it was, so earlier items stay bound behind the label.
                    if (datas == null || datas.Count == 0)
                    {
                        lvwAlarms.IsVisible = false;
                        lbl_nodata.IsVisible = true;
                    }
                    else
                    {
                        lvwAlarms.ItemsSource = datas;
                        lvwAlarms.IsVisible = true;
                        lbl_nodata.IsVisible = false;
                    }
                }
                else
                {
                    // A nonzero Status shows the server's message and leaves the list as it was.
                    DependencyService.Get<IMessage>().ShortAlert(rmodel.Msg);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from a failed date parse, shows this fixed message
                // and leaves the list unchanged.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        #endregion

        #region Click, Touch
        private void LvwAlarms_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as AlarmDataModel;
            if (item != null)
            {
                // Status 1 opens the handling page, which receives the parent reload object.
                // Status 3 and every other value open the detail page.
                switch (item.Status)
                {
                    case 1:
                        Navigation.PushAsync(new AlarmHandlePage(item, m_parentReload));
                        break;
                    case 3:
                        Navigation.PushAsync(new AlarmRecordDetailPage(item));
                        break;
                    default:
                        Navigation.PushAsync(new AlarmRecordDetailPage(item));
                        break;
                }
            }
            // Clearing the selection lets the same row be tapped again. Doing so raises
            // ItemSelected again with a null item, which the check above skips.
            lvwAlarms.SelectedItem = null;
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // The lock together with m_disposed means only the first back tap calls PopAsync.
            lock (this)
            {
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        private async void BtnSave_Clicked(object sender, EventArgs e)
        {
            DateTime sdate = dpStartDate.Date;
            DateTime edate = dpEndDate.Date;
            // A start date later than the end date is rejected before any query. Equal dates are
            // allowed and select a single day.
            if (sdate.CompareTo(edate) > 0)
            {
                DependencyService.Get<IMessage>().ShortAlert("开始时间不能大于结束时间");
                return;
            }
            string key = entry_key.Text;
            // A manual search uses the picked dates, the current filters and the entry text, which
            // may be null if nothing was typed.
            await UpdateAlarmData(sdate.ToString("yyyy-MM-dd"), edate.ToString("yyyy-MM-dd"), key);
        }

        private void CustomEntry_Focused(object sender, FocusEventArgs e)
        {
            // The entry works as a button: gaining focus opens the popup with the category list,
            // and the keyboard is hidden whether or not the popup opens.
            var ce = sender as Views.CustomEntry;
            if (ce != null && ce.IsFocused)
            {
                m_isLevel = false;
                ShowPopViews(true);

                type_listview.ItemsSource = ComConstants.Alarm_Category_Types;
            }
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }
        private void LevelEntry_Focused(object sender, FocusEventArgs e)
        {
            var ce = sender as Views.CustomEntry;
            if (ce != null && ce.IsFocused)
            {
                m_isLevel = true;
                ShowPopViews(true);
                // Levels are sorted by Id here. DataType_listView_ItemSelected sorts them the same
                // way so that a row index maps back to the same level.
                type_listview.ItemsSource = ComConstants.DRANORO_Alarm_Levels.Values.OrderBy(item => item.Id).ToList(); 
            }
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }
        /// <summary>
        /// The background, group view and list are always shown or hidden together.
        /// </summary>
        private void ShowPopViews(bool bshow)
        {
            if (bshow)
            {
                bgStack.IsVisible = true;
                groupView.IsVisible = true;
                stack_list.IsVisible = true;
            }
            else
            {
                bgStack.IsVisible = false;
                groupView.IsVisible = false;
                stack_list.IsVisible = false;
            }
        }
        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowPopViews(false);
        }

        private void DataType_listView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The popup closes first. The tapped row's index is then turned back into an item from
            // whichever list m_isLevel says is showing.
            ShowPopViews(false);

            int index = e.SelectedItemIndex;
            if (m_isLevel)
            {
                // The count check skips any index past the end of the source collection, leaving
                // the previous filter unchanged.
                if (ComConstants.DRANORO_Alarm_Levels.Count > index)
                {
                    m_selectLevel = ComConstants.DRANORO_Alarm_Levels.Values.OrderBy(item => item.Id).ToList()[index];
                    entry_level.Text = m_selectLevel.Name;
                }
            }
            else
            {
                if (ComConstants.Alarm_Category_Types.Count > index)
                {
                    m_selectCategory = ComConstants.Alarm_Category_Types[index];
                    entry_category.Text = m_selectCategory.Name;
                }
            }
        }

        /// <summary>
        /// The "all" option clears the active filter to null, which becomes -1 in the next query,
        /// and the entry shows a fixed label text.
        /// </summary>
        private void AllGroup_Tapped(object sender, EventArgs e)
        {
            ShowPopViews(false);
            if (m_isLevel)
            {
                m_selectLevel = null;
                entry_level.Text = "全部";
            }
            else
            {
                m_selectCategory = null;
                entry_category.Text = "全部";
            }
        }
        #endregion
    }

}
