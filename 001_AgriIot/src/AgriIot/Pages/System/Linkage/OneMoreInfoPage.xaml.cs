/*
 * Shows one linkage record fetched by its id and lets the user edit it: the A and B thresholds,
 * three alarm check boxes and the list of linked points, plus deleting single points or the whole
 * linkage. OnAppearing loads the record and then the full point catalogue. Adding points opens a
 * popup that lists catalogue points not yet linked, collects check-box picks and posts them, then
 * reloads the record. Each successful change sets IsDataReUpdate on the object passed to the
 * constructor so that the calling page can refresh itself.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Badge.Abstractions;
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Common;
using AgriIot.Serve;
using AgriIot.Utils;

namespace AgriIot.Pages.System.Linkage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OneMoreInfoPage : ContentPage
    {
        /// <summary>
        /// Set once the back button has popped the page, so that repeated taps pop it only once.
        /// </summary>
        bool m_disposed = false;
        /// <summary>
        /// Cache of every point returned by GetPointAsync. It is the source for the add-point popup
        /// and is refilled only when it is empty.
        /// </summary>
        List<IotDevicePoint> m_orgPointList = new List<IotDevicePoint>();
        /// <summary>
        /// Points ticked in the popup but not yet posted. It is filled and emptied by
        /// Point_CheckBox_CheckedChanged and cleared in Entry_Confirm_Clicked before the request
        /// goes out.
        /// </summary>
        List<IotDevicePoint> m_selectPoints = new List<IotDevicePoint>();

        string m_Id = null;
        IotLink m_currentLink = null;
        /// <summary>
        /// Receives IsDataReUpdate = true after every successful edit or delete.
        /// </summary>
        IDataUpdatable m_parentReload = null;
        /// <summary>
        /// True from construction until OnAppearing has finished both requests. During that time
        /// CheckAlm_CheckedChanged ignores the check-box changes that RequestDetail makes while it
        /// fills the form.
        /// </summary>
        bool m_firstReload = false;

        /// <summary>
        /// Set by the dictionary lookup in RequestDetail. It is null when the condition code has no
        /// entry, in which case Entry_Completed skips the A≤B check.
        /// </summary>
        ConditionName m_conditionName = null;

        public OneMoreInfoPage(string id, IDataUpdatable dataUpdatable)
        {
            InitializeComponent();

            m_Id = id;
            // Alpha 0.7 gives the popup backdrop a translucent black; ShowPointView shows and
            // hides it.
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);

            m_parentReload = dataUpdatable;
            m_firstReload = true;
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // The detail loads first and the points second. m_firstReload is cleared only after
            // both awaits, so the check boxes are filled while change events are still muted.
            await RequestDetail();

            await RequestPoints();

            m_firstReload = false;
        }

        async Task RequestDetail()
        {
            try
            {
                // Resetting to null first means a failed or empty response leaves no stale record.
                // AddPoint_Click then sees null and tries again.
                m_currentLink = null;
                EntityResult<IotLink> res = await ApiClient.GetInstance().GetLinkByIdAsync(m_Id);
                if (res.Status == 0)
                {
                    m_currentLink = res.Result;
                    if (m_currentLink != null)
                    {
                        stack_content.BindingContext = m_currentLink;
                        // "F" is fixed-point with the culture's default digit count. For example,
                        // 12.5 becomes "12.50" where that count is two.
                        string strParam1 = string.Format("{0:F}", m_currentLink.Param1);
                        string strParam2 = string.Format("{0:F}", m_currentLink.Param2);

                        // TryGetValue writes null to m_conditionName when the code is missing, so
                        // the label and the threshold entries are then left unchanged.
                        ComConstants.Link_dictValues.TryGetValue(m_currentLink.Condition, out m_conditionName);
                        if (m_conditionName != null)
                        {
                            lbl_condition.Text = m_conditionName.Name;
                            UpdateParam12(m_conditionName.Name, strParam1, strParam2);
                        }

                        // Bits 0, 1 and 2 of AlarmMode drive the app, message and email boxes.
                        // GetAmlModel packs them back in the same bit positions.
                        if (BitUtils.GetBitValue(m_currentLink.AlarmMode, 0))
                        {
                            check_app.IsChecked = true;
                        }
                        else
                        {
                            check_app.IsChecked = false;
                        }

                        if (BitUtils.GetBitValue(m_currentLink.AlarmMode, 1))
                        {
                            check_mesg.IsChecked = true;
                        }
                        else
                        {
                            check_mesg.IsChecked = false;
                        }

                        if (BitUtils.GetBitValue(m_currentLink.AlarmMode, 2))
                        {
                            check_email.IsChecked = true;

                        }
                        else
                        {
                            check_email.IsChecked = false;
                        }

                        LinkPoint[] linkPoints = m_currentLink.linkPoints;
                        if (linkPoints != null)
                        {
                            List<LinkPoint> listPoints = linkPoints.ToList<LinkPoint>();
                            // The list is cleared first so that the view rebinds even when a fresh
                            // list holds the same items.
                            lvwPoint.ItemsSource = null;
                            lvwPoint.ItemsSource = listPoints;
                        }
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(res.Msg);
                }
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// The condition name decides which thresholds apply: an 'A' in it shows entry A with
        /// Param1, and a 'B' shows entry B with Param2. The separator line and the grid are shown
        /// when at least one of them applies and hidden when neither does.
        /// </summary>
        void UpdateParam12(string conditionName, string param1, string param2)
        {
            bool bHaveParam = false;
            if (conditionName.Contains('A'))
            {
                entry_a.IsVisible = true;
                entry_a.Text = param1;
                bHaveParam = true;
            }

            if (conditionName.Contains('B'))
            {
                entry_b.IsVisible = true;
                entry_b.Text = param2;
                bHaveParam = true;
            }

            if (bHaveParam)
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

        /// <summary>
        /// Each popup row's check box is bound to an IotDevicePoint. Ticking adds that point to
        /// m_selectPoints and unticking removes it.
        /// </summary>
        void Point_CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            CheckBox box = sender as CheckBox;
            IotDevicePoint select = box.BindingContext as IotDevicePoint;
            if(select != null)
            {
                if (box.IsChecked)
                {
                    m_selectPoints.Add(select);
                }
                else
                {
                    m_selectPoints.Remove(select);
                }
            }
 
        }

        /// <summary>
        /// The record and the catalogue are fetched here if an earlier load left them missing, so
        /// the popup can open even after a failed first load.
        /// </summary>
        async void AddPoint_Click(object sender, EventArgs e)
        {
            if(m_currentLink == null)
            {
                await RequestDetail();
            }

            if(m_orgPointList.Count == 0)
            {
                await RequestPoints();
            } 

            more_point_listview.ItemsSource = Query();

            ShowPointView(true);
        }

        /// <summary>
        /// Returns the catalogue without points already linked to this linkage. Link points whose
        /// Id is 0 are not counted as linked. For example, with catalogue ids {1,2,3} and link
        /// points (Id 5, PointId 2) and (Id 0, PointId 3), the result is {1,3}. With no record or
        /// no link points, the whole catalogue is returned.
        /// </summary>
        IEnumerable<IotDevicePoint> Query()
        {
            if (m_currentLink == null || m_currentLink.linkPoints == null)
            {
                return m_orgPointList;
            }

            var ids = from item in m_currentLink.linkPoints where item.Id != 0 select item.PointId;

            if (ids != null)
            {
                return m_orgPointList.Where(item => !ids.Contains(item.Id)).ToList();
            }
            else
            {
                return m_orgPointList;
            }
        }

        async Task RequestPoints()
        {
            try
            {
                // The list is cleared before the call, so a failure leaves it empty, and
                // AddPoint_Click will request it again next time.
                m_orgPointList.Clear();
                ArrayResult<IotDevicePoint> res = await ApiClient.GetInstance().GetPointAsync("");
                if (res.Status == 0)
                {
                    foreach (IotDevicePoint device in res.Result)
                    {
                        m_orgPointList.Add(device);
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(res.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowPointView(false);
        }

        void Entry_Cancel_Clicked(object sender, EventArgs e)
        {
            ShowPointView(false);
        }

        /// <summary>
        /// The popup closes first. Each picked point becomes a LinkPoint carrying its device name,
        /// point name and id, and all of them are posted together.
        /// </summary>
        async void Entry_Confirm_Clicked(object sender, EventArgs e)
        {
            ShowPointView(false);

            if (m_selectPoints.Count > 0)
            {
                List<LinkPoint> linkPoints = new List<LinkPoint>();

                foreach (IotDevicePoint select in m_selectPoints)
                {
                    linkPoints.Add(new LinkPoint { DeviceName = select.DeviceName, PointName = select.Name, PointId = select.Id });
                }

                // The selection is cleared before the request, so the picks are dropped even if
                // the post fails.
                m_selectPoints.Clear();
                try
                {
                Result res = await ApiClient.GetInstance().PostLinkPointsAsync(m_Id, linkPoints.ToArray<LinkPoint>());
                if (res.Status == 0)
                {
                    m_parentReload.IsDataReUpdate = true;
                    // The record is reloaded so the list shows the new points with the ids the
                    // server assigned.
                    await RequestDetail();
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(res.Msg);
                }
                }
                catch (Exception)
                {
                    DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                }
            }
        }

        /// <summary>
        /// All popup parts are toggled together, so the backdrop, the title, the list and the
        /// buttons always show or hide as one.
        /// </summary>
        void ShowPointView(bool bshow)
        {
            more_point_listview.IsVisible = bshow;
            lbl_poptitle.IsVisible = bshow;
            bgStack.IsVisible = bshow;
            groupStack.IsVisible = bshow;
            groupView.IsVisible = bshow;
            stack_btn.IsVisible = bshow;
        }

        async void RemovePoin_Tapped(object sender, EventArgs e)
        {
            // Users with a Level above 3 may not remove points, so they get an alert and nothing
            // is sent.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            ImageButton clickBtn = sender as ImageButton;

            // The tapped button sits two levels below its ViewCell, whose binding context is the
            // LinkPoint to delete.
            var cell = (ViewCell)clickBtn.Parent.Parent;
            if (cell != null)
            {
                LinkPoint item = cell.BindingContext as LinkPoint;

                bool res1 = await DisplayAlert(string.Empty, "是否要删除测点?", "是", "否");
                if(res1)
                {
                    try
                    {
                    Result res = await ApiClient.GetInstance().DelLinkPointsAsync(item.Id);
                    if (res.Status == 0)
                    {
                        // The array is rebuilt without the deleted item, so the record stays in
                        // step with the list without reloading it.
                        List<LinkPoint> tempPoint = m_currentLink.linkPoints.ToList();
                        tempPoint.Remove(item);
                        m_currentLink.linkPoints = tempPoint.ToArray();
                        lvwPoint.ItemsSource = tempPoint;

                        m_parentReload.IsDataReUpdate = true;
                        DependencyService.Get<IMessage>().ShortAlert("删除成功");
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ShortAlert(res.Msg);
                    }
                    }
                    catch (Exception)
                    {
                        DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                    }
                }
            }
        }

        /// <summary>
        /// Despite its name, this handler deletes the whole linkage after a confirmation. It uses
        /// the same Level check as point removal.
        /// </summary>
        async void btnSave_Clicked(object sender, EventArgs e)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            try
            {
                bool res = await DisplayAlert(string.Empty, "是否要删除联动控制?", "是", "否");
                if (res)
                {
                    Result result = await ApiClient.GetInstance().DelLinkageAsync(m_Id);
                    if (result.Status == 0)
                    {
                        // On success the parent is flagged and the page is popped on the main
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
                        // On failure the page is popped as well, and then the server's message is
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

        /// <summary>
        /// Both entries are parsed every time either one is completed. Text that is null or not
        /// numeric counts as 0, and only the value of the entry that raised the event is sent.
        /// </summary>
        async void Entry_Completed(object sender, EventArgs e)
        {
            Entry entry = sender as Entry;
            if (entry != null)
            {
                float param1 = 0;
                float param2 = 0;

                string strParam1 = entry_a.Text;
                if (strParam1 != null && BitUtils.IsNumeric(strParam1))
                {
                    param1 = Convert.ToSingle(strParam1);
                }

                string strParam2 = entry_b.Text;
                if (strParam2 != null && BitUtils.IsNumeric(strParam2))
                {
                    param2 = Convert.ToSingle(strParam2);
                }

                // For condition Id 1, A must not exceed B. For example, A=10 and B=5 raises an
                // alert and no request is sent, while A=5 and B=10 goes through.
                if (m_conditionName != null && m_conditionName.Id == 1)
                {
                    if (param1 > param2)
                    {
                        DependencyService.Get<IMessage>().ShortAlert("AB数值关系不合法");
                        return;
                    }
                }

                try
                {
                if (entry == entry_a)
                {
                    Result res = await ApiClient.GetInstance().ModifyLinkParam1Async(m_Id, param1);
                    if (res.Status == 0)
                    {
                        m_parentReload.IsDataReUpdate = true;
                        DependencyService.Get<IMessage>().ShortAlert("修改成功");
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ShortAlert(res.Msg);
                    }
                }
                else if (entry == entry_b)
                {
                    Result res = await ApiClient.GetInstance().ModifyLinkParam2Async(m_Id, param2);
                    if (res.Status == 0)
                    {
                        m_parentReload.IsDataReUpdate = true;
                        DependencyService.Get<IMessage>().ShortAlert("修改成功");
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ShortAlert(res.Msg);
                    }
                }
                }
                catch (Exception)
                {
                    DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                }
            }
        }

        async void CheckAlm_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // This skips the changes RequestDetail makes to the check boxes during the first load,
            // which would otherwise post the loaded state straight back.
            if (m_firstReload)
            {
                return;
            }

            try
            {
                // The three-character flag string is parsed as base 2. For example, email off,
                // message on and app on gives "011", which is 3.
                int mode = Convert.ToInt32(GetAmlModel(), 2);
                Result res = await ApiClient.GetInstance().ModifyLinkAlarmAsync(m_currentLink.Id, mode);

                if (res.Status == 0)
                {
                    m_parentReload.IsDataReUpdate = true;
                    DependencyService.Get<IMessage>().ShortAlert("修改成功");
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(res.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Characters are written from the most significant bit down: email, then message, then
        /// app. These match bit indexes 2, 1 and 0 as read in RequestDetail, so email counts 4,
        /// message 2 and app 1.
        /// </summary>
        string GetAmlModel()
        {
            string strFlag = "";
            //Email
            if (check_email.IsChecked)
            {
                strFlag += "1";
            }
            else
            {
                strFlag += "0";
            }
            //msg
            if (check_mesg.IsChecked)
            {
                strFlag += "1";
            }
            else
            {
                strFlag += "0";
            }

            //APP
            if (check_app.IsChecked)
            {
                strFlag += "1";
            }
            else
            {
                strFlag += "0";
            }
            return strFlag;
        }

        void IbtnBack_Click(object sender, EventArgs e)
        {
            // Together with m_disposed, the lock makes sure only the first back tap pops the page.
            lock (this)
            {
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }
    }
}
