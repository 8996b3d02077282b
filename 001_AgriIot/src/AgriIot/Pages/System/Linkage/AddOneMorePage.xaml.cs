/*
 * Builds one linkage rule on a form and posts it to the server. A trigger condition is picked from
 * a list ordered by Id, and its row index then filters the fetched points offered as the trigger
 * device and decides whether the A and B threshold fields show. Output points are gathered in two
 * stages: checkboxes fill a temporary selection, and Confirm appends it to the final list, whose
 * rows can later be removed. Saving checks permission and inputs, packs three notify checkboxes
 * into one number, sends everything in one request, then flags the parent page to reload and pops.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Common;
using AgriIot.DataLogic;
using AgriIot.Serve;
using AgriIot.Utils;
using AgriIot.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.System.Linkage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddOneMorePage : ContentPage
    {
        /// <summary>
        /// Set by the first back tap so that repeated taps, guarded by the lock, pop the page only
        /// once.
        /// </summary>
        private bool m_disposed = false;

        /// <summary>
        /// Index into m_conditionNames of the chosen trigger; -1 until a condition is picked, and
        /// Device_Focused refuses to list devices while it is negative.
        /// </summary>
        private int m_condition_index = -1;    //触发条件，在联动赋值时使用

        /// <summary>
        /// Condition entries sorted by Id, so a row index from condition_listview maps straight
        /// back to its entry here.
        /// </summary>
        private readonly List<ConditionName> m_conditionNames;

        private List<LinkPoint> m_linkPoints = new List<LinkPoint>();

        /// <summary>
        /// All points fetched from the server; refilled on every OnAppearing and, when empty,
        /// before the add-points panel opens.
        /// </summary>
        private List<IotDevicePoint> m_orgPointList = new List<IotDevicePoint>();

        /// <summary>
        /// Points ticked in the add-points panel since it was opened; cleared on open, confirm and
        /// cancel.
        /// </summary>
        private List<IotDevicePoint> m_selectPoints = new List<IotDevicePoint>();   //多点联动中的子选择框

        /// <summary>
        /// Output points sent with the rule; grows on Confirm and shrinks when a row's remove
        /// button is tapped.
        /// </summary>
        private List<IotDevicePoint> m_finalSelectPoints = new List<IotDevicePoint>();  //多点联动 （最终选择的点）

        /// <summary>
        /// Trigger device chosen from dev_listview; reset to null whenever the condition changes.
        /// </summary>
        private IotDevicePoint m_firstDevice;  //点击联动 （选点界面的子选择框）

        /// <summary>
        /// Gets IsDataReUpdate set after a successful save so the caller can refresh.
        /// </summary>
        private IDataUpdatable m_parentReload;


        #region 页面实现

        public AddOneMorePage(IDataUpdatable dataReload)
        {
            InitializeComponent();

            m_conditionNames = ComConstants.Link_dictValues.Values.OrderBy(item => item.Id).ToList();

            // Any edit of the name field enables the save button.
            lbl_entryName.TextChanged += EdtValue_TextChanged;
            
            m_parentReload = dataReload;
        }

        //页面编辑监控
        void EdtValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Runs only on the first change; later edits find the button already enabled.
            if (btnSave.IsEnabled == false)
            {
                btnSave.BackgroundColor = Color.FromHex("#FFFFFF");  //修改BtnSave属性值
                btnSave.IsEnabled = true;
            }
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();            

            // Reloads the point list each time the page shows; RequestPoints clears the old list
            // first, so repeated appearances do not duplicate points.
            await RequestPoints();
        }
        #endregion


        #region 控件处理

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                // The flag is checked and set inside the lock, so a second tap arriving before
                // navigation finishes does nothing.
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }


        private async void BtnSave_Clicked(object sender, EventArgs e)
        {
            await AddTrigger();
        }

        #endregion

        //第二界面 设置方法的实现

        #region 数据控件显隐方法

        private void UpdateDevDataView(bool show)
        {
            // Each panel helper shows its own panel inside the shared bgStack overlay and hides
            // the other panels, so one panel is open at a time.
            if (show)
            {
                bgStack.IsVisible = true;
                groupStack.IsVisible = true;  
                groupView.IsVisible = true;
            }
            else
            {
                bgStack.IsVisible = false;
                groupStack.IsVisible = false;  
                groupView.IsVisible = false;
            }
            pointStack.IsVisible = false;
            conditionStack.IsVisible = false;            
        }

        private void UpdatePointDataView(bool show)
        {
            if (show)
            {
                bgStack.IsVisible = true;
                pointStack.IsVisible = true;
                // The single-point view hides the confirm and cancel buttons and the multi-select
                // list that UpdateMorePointDataView shows.
                stack_btn.IsVisible = false;
                more_point_listview.IsVisible = false;
                groupView.IsVisible = true;
            }
            else
            {
                bgStack.IsVisible = false;
                pointStack.IsVisible = false;
                groupView.IsVisible = false;
            }
            groupStack.IsVisible = false;
            conditionStack.IsVisible = false;
  

        }

        private void UpdateMorePointDataView(bool show)
        {
            if (show)
            {
                bgStack.IsVisible = true;
                pointStack.IsVisible = true;
                stack_btn.IsVisible = true;
                more_point_listview.IsVisible = true;
                groupView.IsVisible = true;
            }
            else
            {
                bgStack.IsVisible = false;
                pointStack.IsVisible = false;
                groupView.IsVisible = false;
            }
             groupStack.IsVisible = false;
            conditionStack.IsVisible = false;

        }
        private void UpdateConditionDataView(bool show)
        {
            if (show)
            {
                bgStack.IsVisible = true;
                conditionStack.IsVisible = true;
                groupView.IsVisible = true;
            }
            else
            {
                bgStack.IsVisible = false;
                conditionStack.IsVisible = false;
                groupView.IsVisible = false;
            }
            groupStack.IsVisible = false;
            pointStack.IsVisible = false;
        }

        #endregion


        
        /// <summary>
        /// Tapping the dimmed background closes whichever panel is open without changing any
        /// selection.
        /// </summary>
        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            bgStack.IsVisible = false;
            groupStack.IsVisible = false;
            groupView.IsVisible = false;
            pointStack.IsVisible = false;
            conditionStack.IsVisible = false;
        }

        #region 编辑框选项

        private void Device_Focused(object sender, FocusEventArgs e)  //设备选择辑框
        {
            UpdateDevDataView(true);

            // The device list depends on the condition, so it is not filled until one is chosen.
            if (m_condition_index < 0)
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择触发条件");
                return;
            }

            DependencyService.Get<IKeyboardHelper>().HideKeyboard();

            #region 赋控件值
            // Cleared first so an empty fetched list leaves the panel empty rather than showing
            // the previous rows.
            dev_listview.ItemsSource = null;            
            if (m_orgPointList.Count > 0)
            {
                IEnumerable<IotDevicePoint> points = null;
                // Condition 0 lists points with RwMode 0 and SignalType 0, condition 1 those with
                // RwMode 0 and SignalType 1.
                switch (m_condition_index)
                {
                    case 0:
                        points = m_orgPointList.Where(item => item.RwMode == 0 && item.SignalType == 0);
                        break;
                    case 1:
                        points = m_orgPointList.Where(item => item.RwMode == 0 && item.SignalType == 1);
                        break;
                }
                dev_listview.ItemsSource = points.ToList();
            }

            #endregion
        }


        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            UpdateDevDataView(false);
            if (e.SelectedItem != null)
            {
                m_firstDevice = e.SelectedItem as IotDevicePoint;
                // Shown as name, code in brackets, then the point name, e.g. "Pump[P01] -Level".
                device_entry_ld1.Text = m_firstDevice.DeviceName + "[" + m_firstDevice.DeviceCode + "] -" + m_firstDevice.Name;                
            }
            // Clearing the selection lets the same row be picked again; the null event this raises
            // is ignored by the check above.
            dev_listview.SelectedItem = null;
        }

        /// <summary>
        /// Shows entry_a when the condition's name contains the letter A and entry_b when it
        /// contains B; a name with neither letter hides both fields.
        /// </summary>
        private void UpdateParam12(int index)   //根据触发条件来更新A,B临界值
        {
            if (m_conditionNames == null)
            {
                entry_a.IsVisible = false;
                entry_b.IsVisible = false;
                return;
            }
            ConditionName cn = m_conditionNames[index];
            if (cn!=null)
            {
                if (cn.Name.Contains('A'))
                {
                    entry_a.IsVisible = true;
                }
                else
                {
                    entry_a.IsVisible = false;
                }
                if (cn.Name.Contains('B'))
                {
                    entry_b.IsVisible = true;
                }
                else
                {
                    entry_b.IsVisible = false;
                }
            }
        }


        private void CondtionTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {   
            condition_listview.ItemsSource = m_conditionNames;
            // Sizes the list to fit every row, e.g. 5 conditions at a RowHeight of 40 give 200.
            condition_listview.HeightRequest = (double)(condition_listview.RowHeight*m_conditionNames.Count);
            UpdateConditionDataView(true);
        }



        private void ConditionListview_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            UpdateConditionDataView(false);
            ConditionName cn = e.SelectedItem as ConditionName;

            if (cn != null)
            {
                // A new condition changes which points qualify as trigger, so the earlier device
                // choice and its text are dropped.
                m_firstDevice = null;
                device_entry_ld1.Text = "";

                m_condition_index = e.SelectedItemIndex;
                UpdateParam12(m_condition_index);
                lbl_condition.Text = cn.Name;
            }
        }
        #endregion



        #region  网络请求方法

        /// <summary>
        /// Validates in order: a user level above 3 is refused, then the name, trigger device,
        /// condition text, A/B relation and at least one output point are checked; the first
        /// failure shows a message and returns before any request.
        /// </summary>
        private async Task AddTrigger()
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            string name = lbl_entryName.Text;
            if (string.IsNullOrEmpty(name))
            {
                DependencyService.Get<IMessage>().ShortAlert("请输入联动设置名称");
                return;
            }

            if (m_firstDevice == null)
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择设备");
                return;
            }
            if (String.IsNullOrEmpty(lbl_condition.Text))
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择触发条件");
                return;
            }

            // The server gets the entry's Id, not its row index.
            int condition_index = m_conditionNames[m_condition_index].Id;

            String strValue = GetAmlModel();            
            // The three checkbox digits are read as binary, e.g. email on, message off, app on
            // gives "101", which is 5; the value lies from 0 to 7.
            int alarmSetValue = Convert.ToInt32(strValue, 2);            

            float a = 0;
            float b = 0;
            String strA = entry_a.Text;
            // Empty or non-numeric text leaves the value at 0 for the range check, while the raw
            // strA and strB text is what gets posted.
            if (strA!=null)
            {
                if (BitUtils.IsNumeric(strA))
                {
                    a = Convert.ToSingle(strA);
                }                             
            }
            String strB = entry_b.Text;
            if (strB != null)
            {
                if (BitUtils.IsNumeric(strB))
                {
                    b = Convert.ToSingle(strB);
                }
            }
            // For condition index 1, A must not exceed B, e.g. A=30 with B=10 is refused.
            if (m_condition_index == 1 && a > b)
            {
                DependencyService.Get<IMessage>().ShortAlert("AB数值关系不合法");
                return;
            }


            List<LinkPoint> points = new List<LinkPoint>();
            if (m_finalSelectPoints.Count == 0)
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择联动设备");
                return;
            }
            foreach (IotDevicePoint item in m_finalSelectPoints)
            {
                points.Add(new LinkPoint { DeviceName = item.DeviceName, PointId = item.Id, PointName = item.Name });
            }

            try
            {
                // The name is trimmed before sending; any exception from the call is reported as a
                // network problem.
                Result dt = await ApiClient.GetInstance().PostLinkageAsync(name.Trim(), m_firstDevice.DeviceName, m_firstDevice.Name, m_firstDevice.Id, condition_index, strA, strB, alarmSetValue, points);
                if (dt.Status == 0)
                {
                    // The flag is set before popping so the parent sees it when it reappears.
                    m_parentReload.IsDataReUpdate = true;
                    await Navigation.PopAsync();
                    DependencyService.Get<IMessage>().ShortAlert("添加成功");
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(dt.Msg);
                }
            }
            catch(Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        #endregion


        #region


        private async void AddPoint_Click(object sender, EventArgs e)
        {
            // Fetches points first if the earlier load found none.
            if (m_orgPointList.Count==0)
            {
                await RequestPoints();
            }
            // Starts a fresh temporary selection each time the panel opens.
            m_selectPoints.Clear();
            more_point_listview.ItemsSource = null;
            // Reset to null so the list rebinds even when the same collection is handed back.
            more_point_listview.ItemsSource = Query();
            UpdateMorePointDataView(true);
        }

        /// <summary>
        /// Returns fetched points not yet in the final list, as judged by List.Contains, so a point
        /// cannot be added twice through this panel; with no final points it returns the fetched
        /// list itself.
        /// </summary>
        private IEnumerable<IotDevicePoint> Query()
        {
            if (m_finalSelectPoints.Count > 0)
            {
                return m_orgPointList.Where(item => !m_finalSelectPoints.Contains(item)).ToList();
            }
            else
            {
                return m_orgPointList;
            }
        }

        private void Entry_Confirm_Clicked(object sender, EventArgs e)
        {
            if (m_selectPoints.Count > 0)
            {
                // Appended to the final list; ItemsSource is reset to null first because a plain
                // List raises no change notice and the same instance is bound again.
                m_finalSelectPoints.AddRange(m_selectPoints);
                lvwPoint.ItemsSource = null;
                lvwPoint.ItemsSource = m_finalSelectPoints;
            }
            m_selectPoints.Clear();
            UpdateMorePointDataView(false);
        }

        private void Entry_Cancel_Clicked(object sender, EventArgs e)
        {
            m_selectPoints.Clear();
            UpdateMorePointDataView(false);
        }        

        private async Task RequestPoints()
        {
            try
            {
                m_orgPointList.Clear();
                // A non-zero status leaves the list empty and shows the server's message.
                ArrayResult<IotDevicePoint> result = await ApiClient.GetInstance().GetPointAsync("");
                if (result.Status == 0)
                {
                    foreach (IotDevicePoint point in result.Result)
                    {
                        m_orgPointList.Add(point);
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch(Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        private async void RemovePoin_Tapped(object sender, EventArgs e)
        {
            // Removing an output point needs the same level as saving.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            // Expects the remove button to sit two levels below its ViewCell, whose BindingContext
            // is the point to drop.
            ViewCell parent = ((sender as ImageButton).Parent.Parent as ViewCell);
            if (parent != null)
            {                
                IotDevicePoint point = parent.BindingContext as IotDevicePoint;
                if (point != null)
                {
                    m_finalSelectPoints.Remove(point);
                    lvwPoint.ItemsSource = null;
                    lvwPoint.ItemsSource = m_finalSelectPoints;
                }
            }
        }

        private void Point_CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            CheckBox checkBox = (sender as CheckBox);
            IotDevicePoint lpoint = checkBox.BindingContext as IotDevicePoint;
            if (lpoint != null)
            {
                // Ticking adds the row's point to the temporary selection and unticking removes
                // it; nothing reaches the final list until Confirm.
                if (checkBox.IsChecked)
                {
                    m_selectPoints.Add(lpoint);
                }
                else
                {
                    m_selectPoints.Remove(lpoint);
                }
            }
        }
        #endregion

        private void CheckAlm_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
        }

        /// <summary>
        /// Builds a three-character string of 1 and 0 from the email, message and app checkboxes in
        /// that order; AddTrigger parses it as binary.
        /// </summary>
        private String GetAmlModel()
        {
            String value = "";
            if (check_email.IsChecked)
            {
                value += "1";
            }
            else
            {
                value += "0";
            }
            if (check_mesg.IsChecked)
            {
                value += "1";
            }
            else
            {
                value += "0";
            }
            if (check_app.IsChecked)
            {
                value += "1";
            }
            else
            {
                value += "0";
            }
            return value;
        }
    }
}
