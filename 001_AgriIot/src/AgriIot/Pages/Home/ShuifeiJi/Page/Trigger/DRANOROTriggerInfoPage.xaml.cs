/*
 * Shows one trigger's details, which the caller passes in along with a device id and a parent page
 * to refresh. On first appearance it fills the labels and parameter entries from lookup tables,
 * then loads the device point list. A popup overlay lets the user tick points into a selection
 * list. The page can delete the trigger through the API, flagging the parent to reload before
 * popping back.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Common;
using AgriIot.DataLogic;
using AgriIot.Serve;
using AgriIot.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Trigger
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DRANOROTriggerInfoPage : ContentPage
    {
        /// <summary>
        /// Set once the back button has popped the page, so repeated taps pop only once; read and
        /// written under the lock in IbtnBack_Click.
        /// </summary>
        private bool m_disposed;
        /// <summary>
        /// 0 until the first load in OnAppearing has finished, then 1; accessed with volatile reads
        /// and writes.
        /// </summary>
        private int m_dataLoad;
        private int m_deviceId;
        private DRANOROTrigger m_dranoroTrigger;
        /// <summary>
        /// After a successful delete its IsDataReUpdate is set to true so the previous page
        /// refreshes.
        /// </summary>
        private IDataUpdatable m_parentReload;
        /// <summary>
        /// Filled in RequestDetail from the trigger's Cdtn; stays null when the lookup misses, and
        /// Entry_Completed reads its Id.
        /// </summary>
        private ConditionName m_conditionName;
        private List<IotDevicePoint> m_orgPointList = new List<IotDevicePoint>();
        /// <summary>
        /// Holds the points whose checkbox is ticked; Point_CheckBox_CheckedChanged adds and
        /// removes entries as boxes change.
        /// </summary>
        private List<IotDevicePoint> m_selectPoints = new List<IotDevicePoint>();
        public DRANOROTriggerInfoPage(int devId, DRANOROTrigger trigger, IDataUpdatable dataUpdatable)
        {
            InitializeComponent();
            m_deviceId = devId;
            m_dranoroTrigger = trigger;
            // Black at 0.7 alpha, so the popup's background dims the page behind it.
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);
            m_parentReload = dataUpdatable;
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Only the first appearance loads data, so coming back from another page does not
            // request again. The flag is set only after RequestPoints has been awaited.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                RequestDetail();
                await RequestPoints();
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }
        private void RequestDetail()
        {
            // Binding the content stack to the trigger lets the XAML bindings read its properties
            // directly.
            stack_content.BindingContext = m_dranoroTrigger;
            // The "F" fixed-point format uses the current culture's decimal digits, e.g. 12.5
            // becomes "12.50" when that count is two.
            String param1 = string.Format("{0:F}", m_dranoroTrigger.ParamA);
            String param2 = string.Format("{0:F}", m_dranoroTrigger.ParamB);
        
            // On a miss TryGetValue leaves m_conditionName null, so the condition label and
            // parameter entries keep their XAML state.
            ComConstants.DRANORO_Alarm_dictValues.TryGetValue(m_dranoroTrigger.Cdtn, out m_conditionName);
            if (m_conditionName != null)
            {
                lbl_condition.Text = m_conditionName.Name;
                UpdateParam12(m_conditionName.Name, param1, param2);
            }
            ConditionName alarmLvCdtn;
            // The alarm level name is looked up the same way and is only shown when the level is
            // found.
            ComConstants.DRANORO_Alarm_Levels.TryGetValue(m_dranoroTrigger.AlarmLevel, out alarmLvCdtn);
            if (alarmLvCdtn != null)
            {
                alarm_entry_level.Text = alarmLvCdtn.Name;
            }
        }
        /// <summary>
        /// Shows the entries by the letters in the condition name: 'A' shows entry_a with param1,
        /// 'B' shows entry_b with param2, and both letters show both. The match is case-sensitive.
        /// When neither letter is present, the grid and its divider line are hidden.
        /// </summary>
        private void UpdateParam12(string conditionName, string param1, string param2)
        {
            bool haveParam = false;
            if (conditionName.Contains('A'))
            {
                entry_a.IsVisible = true;
                entry_a.Text = param1;
                haveParam = true;
            }
            if (conditionName.Contains('B'))
            {
                entry_b.IsVisible = true;
                entry_b.Text = param2;
                haveParam = true;
            }
            if (haveParam)
            {
                entry_line.IsVisible = true;
                grid_entry.IsVisible = true;
            }
            else
            {
                entry_line.IsVisible = false;
                grid_entry.IsVisible = false;
            }
        }
        //点击选择点
        private void Point_CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            CheckBox chk = sender as CheckBox;
            IotDevicePoint model = chk.BindingContext as IotDevicePoint;
            if (model != null)
            {
                if (chk.IsChecked)
                {
                    m_selectPoints.Add(model);
                }
                else
                {
                    m_selectPoints.Remove(model);
                }
            }
        }
        private IEnumerable<IotDevicePoint> Query()
        {
            return m_orgPointList;
        }
        private async Task RequestPoints()
        {
            try
            {
                // The list is cleared before the request, so a failed call or an exception leaves
                // it empty.
                m_orgPointList.Clear();
                var result = await ApiClient.GetInstance().GetPointAsync(string.Empty);
                // Status 0 means success; any other status shows the server's Msg as a short
                // alert.
                if (result.Status == 0)
                {
                    foreach (var pt in result.Result)
                    {
                        m_orgPointList.Add(pt);
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        //遮罩
        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowPointView(false);
        }
        private void Entry_Cancel_Clicked(object sender, EventArgs e)
        {
            ShowPointView(false);
        }
        private void Entry_Confirm_Clicked(object sender, EventArgs e)
        {
            // The popup closes first, whether or not any points were selected.
            ShowPointView(false);
            if (m_selectPoints.Count > 0)
            {
                List<LinkPoint> pointLinks = new List<LinkPoint>();
                foreach (var model in m_selectPoints)
                {
                    pointLinks.Add(new LinkPoint()
                    {
                        DeviceName = model.DeviceName,
                        PointName = model.Name,
                        PointId = model.Id
                    });
                }
            }
        }
        #region 工具方法
        private void ShowPointView(bool bshow)
        {
            more_point_listview.IsVisible = bshow;
            lbl_poptitle.IsVisible = bshow;
            bgStack.IsVisible = bshow;
            groupStack.IsVisible = bshow;
            groupView.IsVisible = bshow;
            stack_btn.IsVisible = bshow;
        }
        #endregion
        private async void btnRemove_Clicked(object sender, EventArgs e)
        {
            // Users with a Level above 3 are refused; levels 3 and below go on to the confirmation
            // prompt.
            if(ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            try
            {
                var ret = await DisplayAlert(string.Empty, "是否要删除水肥机触发器?", "是", "否");
                if (ret)
                {
                    var result = await ApiClient.GetInstance().DeleteDRANOROTriggerAsync(m_deviceId, m_dranoroTrigger.Id);
                    if (result.Status == 0)
                    {
                        // On success, the reload flag, the pop and the toast run on the main
                        // thread.
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            m_parentReload.IsDataReUpdate = true;
                            Navigation.PopAsync();
                            DependencyService.Get<IMessage>().ShortAlert("删除成功");
                        });
                    }
                    else
                    {
                        // On failure the page is still popped, and then the server's message is
                        // shown.
                        await Navigation.PopAsync();
                        DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                    }
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        //区间比较
        private void Entry_Completed(object sender, EventArgs e)
        {
            Entry entry = sender as Entry;
            if (entry != null)
            {
                // An empty or non-numeric entry counts as 0, so a blank A with B=-1 compares 0 >
                // -1.
                float batmspecify = 0;
                float btomspecify = 0;
                string strMin = entry_a.Text;
                if (strMin != null && BitUtils.IsNumeric(strMin))
                {
                    batmspecify = Convert.ToSingle(strMin);
                }
                string strMax = entry_b.Text;
                if (strMax != null && BitUtils.IsNumeric(strMax))
                {
                    btomspecify = Convert.ToSingle(strMax);
                }
                // Only condition Id 1 requires A to be no greater than B; for example, A=5 and B=3
                // raise the alert. Other conditions are not checked.
                if (m_conditionName.Id == 1 && batmspecify > btomspecify)
                {
                    DependencyService.Get<IMessage>().ShortAlert("AB数值关系不合法");
                    return;
                }
            }
        }
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // The lock and flag together make sure the page is popped at most once, even if the
            // click fires twice.
            lock (this)
            {
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }
        private void Level_Focused(object sender, FocusEventArgs e)
        {
 
        }
    }
}
