/*
 * Lets the user build a new linkage trigger by picking a control point, a condition with optional
 * A and B thresholds, an alarm level, notification channels and contact people, and then sending
 * it to the server. When the page appears it loads the control points and then the contacts from
 * ApiClient into the lists behind the pickers. The condition catalogue and the alarm-level list
 * share one popup ListView, and m_conditionType records which one is showing so the selection
 * handler knows where to store the pick. Saving checks the fields in a fixed order, packs the two
 * channel checkboxes into a bit mask and posts a TriggerInput, and on success the page pops
 * itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Common;
using AgriIot.DataLogic;
using AgriIot.Serve;
using AgriIot.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.System.Trigger
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddTriggerPage : ContentPage
    {
        /// <summary>
        /// Set once the back button has popped the page, so repeated taps inside the lock call
        /// PopAsync only once.
        /// </summary>
        private bool m_disposed;

        /// <summary>
        /// 条件选择类型：0-联动条件，1-报警级别
        /// </summary>
        private int m_conditionType;

        /// <summary>
        /// Condition picked from the popup; its Id becomes TriggerInput.Condition and its Name
        /// decides which threshold entries are shown.
        /// </summary>
        private ConditionName m_conditionSelect;

        /// <summary>
        /// Fixed condition catalogue keyed by Id; the Id is what the server receives, and the
        /// letters A and B in a Name mark which thresholds that condition uses.
        /// </summary>
        private readonly Dictionary<int, ConditionName> m_dictValues = new Dictionary<int, ConditionName>
        {
            {0, new ConditionName {Id = 0, Name = "开关OFF"}},
            {1, new ConditionName {Id = 1, Name = "开关ON"}},
            {2, new ConditionName {Id = 2, Name = "数值小于A"}},
            {3, new ConditionName {Id = 3, Name = "数值大于A"}},
            {4, new ConditionName {Id = 4, Name = "数值大于A且小于B"}},
            {5, new ConditionName {Id = 5, Name = "数值小于A或大于B"}},
            {6, new ConditionName {Id = 6, Name = "数值等于A"}},
        };
        /// <summary>
        /// Catalogue values sorted by Id, built in the constructor and used as the popup source
        /// when conditions are being picked.
        /// </summary>
        private readonly List<ConditionName> m_conditionNames;

        /// <summary>
        /// Alarm levels from ComConstants sorted by Id; the chosen entry's Id is sent as
        /// TriggerInput.Level.
        /// </summary>
        private readonly List<ConditionName> m_levelNames;
        private ConditionName m_levelSelect;

        /// <summary>
        /// Control points from the server; the request methods append to this list and the contact
        /// list rather than replacing them.
        /// </summary>
        private List<PointIdentity> m_orgPointList = new List<PointIdentity>();
        private PointIdentity m_selectPoint = null;
        /// <summary>
        /// Contacts bound to lvw_liaison; m_selectUsers tracks whichever rows currently have their
        /// checkbox ticked.
        /// </summary>
        private List<IotLiaisons> m_companyUsers = new List<IotLiaisons>();
        private List<IotLiaisons> m_selectUsers = new List<IotLiaisons>();

        public AddTriggerPage()
        {
            InitializeComponent();
            // Ordering by Id keeps the popup rows in catalogue order whatever order the dictionary
            // enumerates in.
            m_conditionNames = m_dictValues.Values.OrderBy(item => item.Id).ToList();
            m_levelNames = ComConstants.DRANORO_Alarm_Levels.Values.OrderBy(item => item.Id).ToList();
            // Any edit to the name field enables the save button.
            lbl_entryName.TextChanged += EdtValue_TextChanged;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Awaited in sequence, points first and then contacts; each request catches its own
            // exceptions, so a failure in the first still lets the second run.
            await RequestControlPointsAsync();
            await RequestUsers();
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        public async Task RequestControlPointsAsync()
        {
            try
            {
                var response = await ApiClient.GetInstance().GetIotControlPointsAsync("");
                if (response.Status == Api.Response.ResponseStatus.Normal)
                {
                    // A normal response with a null Result leaves the point list as it was.
                    if (response.Result != null)
                        m_orgPointList.AddRange(response.Result);
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(response.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private async Task RequestUsers()
        {
            try
            {
                var response = await ApiClient.GetInstance().GetLiaisonsAsync();
                if (response.Status == Api.Response.ResponseStatus.Normal)
                {
                    var companyUsers = response.Result;
                    if (companyUsers != null)
                    {
                        m_companyUsers.AddRange(companyUsers);
                        lvw_liaison.ItemsSource = m_companyUsers;
                    }
                }
                else
                {
                    // An expired token clears the login flag and returns to the root page instead
                    // of showing the server message.
                    if (response.Status == Api.Response.ResponseStatus.AccessTokenExpired)
                    {
                        await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
                        CommonCache.GetInstance().Islogin = false;
                        await Navigation.PopToRootAsync();
                        return;
                    }
                    DependencyService.Get<IMessage>().ShortAlert(response.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Enables save the first time the text changes; later changes find it already enabled and
        /// do nothing.
        /// </summary>
        void EdtValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!btnSave.IsEnabled)
            {
                btnSave.BackgroundColor = Color.FromHex("#FFFFFF");
                btnSave.IsEnabled = true;
            }
        }

        private void PointListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Closes the popup first, then stores the point and shows it as device name, device
            // code in parentheses, then point name.
            ShowPopPointView(false);
            if (e.SelectedItem is PointIdentity item)
            {
                m_selectPoint = item;
                one_entry_ld1.Text = item.DeviceName + "(" + item.DeviceCode + ")" + item.Name;
            }
        }

        private void OneEntry_Focused(object sender, FocusEventArgs e)
        {
            // Hiding the keyboard lets the point field act as a picker, and the overlay then lists
            // the points loaded so far.
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            ShowPopPointView(true);
            point_listview.ItemsSource = m_orgPointList;
        }

        private void ShowPopPointView(bool bShow)
        {
            bgStack.IsVisible = bShow;
            groupView.IsVisible = bShow;
            pointStack.IsVisible = bShow;
        }

        private void Point_CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Keeps m_selectUsers in step with the checkboxes by taking the row's IotLiaisons from
            // the checkbox BindingContext.
            if (sender is CheckBox thisCheckBox)
            {
                if (thisCheckBox.BindingContext is IotLiaisons info)
                {
                    if (thisCheckBox.IsChecked)
                        m_selectUsers.Add(info);
                    else
                        m_selectUsers.Remove(info);
                }
            }
        }

        private async void BtnSave_Clicked(object sender, EventArgs e)
        {
            await AddTrigger();
        }

        private void ShowConditionView(bool show)
        {
            if (show) {
                bgStack.IsVisible = show;
                groupView.IsVisible = show;
                pop_condition.IsVisible = show;
            }
            else {
                bgStack.IsVisible = show;
                groupView.IsVisible = show;
                pop_condition.IsVisible = show;
            }
            // The point popup is hidden in both branches so it can never sit under the condition
            // popup.
            pointStack.IsVisible = false;
        }

        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            // Tapping the background closes every popup along with the overlay.
            bgStack.IsVisible = false;
            groupView.IsVisible = false;
            pointStack.IsVisible = false;
            pop_condition.IsVisible = false;
        }

        private void lbl_level_Focused(object sender, FocusEventArgs e)
        {
            ShowConditionView(true);
            m_conditionType = 1;
            // Clearing ItemsSource before assigning the level list forces the shared ListView to
            // rebind when switching between the two lists.
            condition_listview.ItemsSource = null;
            condition_listview.ItemsSource = m_levelNames;
        }

        private void CondtionTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            ShowConditionView(true);
            m_conditionType = 0;
            condition_listview.ItemsSource = null;
            condition_listview.ItemsSource = m_conditionNames;
        }

        private void ConditionListview_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The popup closes on any selection, and m_conditionType routes the pick either to the
            // condition (with threshold entries refreshed) or to the alarm level.
            ShowConditionView(false);

            if (e.SelectedItem is ConditionName condition)
            {
                switch (m_conditionType)
                {
                    case 0:
                        m_conditionSelect = condition;
                        lbl_condition.Text = condition.Name;
                        UpdateParam12(condition);
                        break;

                    case 1:
                        m_levelSelect = condition;
                        lbl_level.Text = condition.Name;
                        break;
                }
            }
        }

        /// <summary>
        /// Shows entry_a when the condition Name contains 'A' and entry_b when it contains 'B'; for
        /// example Id 4 names both letters, so both entries appear, while Id 0 names neither and
        /// both are hidden. A null condition leaves visibility unchanged.
        /// </summary>
        private void UpdateParam12(ConditionName condition)
        {
            if (m_conditionNames == null)
            {
                entry_a.IsVisible = false;
                entry_b.IsVisible = false;
                return;
            }

            if (condition != null)
            {
                if (condition.Name.Contains('A'))
                    entry_a.IsVisible = true;
                else
                    entry_a.IsVisible = false;

                if (condition.Name.Contains('B'))
                    entry_b.IsVisible = true;
                else
                    entry_b.IsVisible = false;
            }
        }

        async Task AddTrigger()
        {
            // Users whose ApiClient Level is above 3 are refused before any field is checked.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            var name = lbl_entryName.Text;
            if (string.IsNullOrEmpty(name))
            {
                DependencyService.Get<IMessage>().ShortAlert("请输入联动设置名称");
                return;
            }

            var content = lbl_alert_content.Text;
            if (string.IsNullOrEmpty(content))
            {
                DependencyService.Get<IMessage>().ShortAlert("请输入内容");
                return;
            }

            if (m_conditionSelect == null)
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择报警条件");
                return;
            }

            // GetAmlModel gives two binary digits, email then message, so email only is "10" = 2,
            // message only is "01" = 1, both is "11" = 3 and neither is 0.
            int iModle = Convert.ToInt32(GetAmlModel(), 2);
            float paramA = 0;
            float paramB = 0;
            var strParamA = entry_a.Text;
            // A threshold that is empty or fails BitUtils.IsNumeric stays 0, so conditions that
            // use neither A nor B still send zeros.
            if (strParamA != null && BitUtils.IsNumeric(strParamA)) paramA = Convert.ToSingle(strParamA);
            var strParamB = entry_b.Text;
            if (strParamB != null && BitUtils.IsNumeric(strParamB)) paramB = Convert.ToSingle(strParamB);

            // The level, point and contact checks run after the thresholds are parsed, so any of
            // them can still stop the save.
            if (m_levelSelect == null)
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择报警级别");
                return;
            }

            if (m_selectPoint == null)
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择设备信息");
                return;
            }

            if (m_selectUsers.Count == 0)
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择报警联系人");
                return;
            }

            // Status is fixed to 1 for a new trigger, Source carries the point's device name, and
            // the selected contacts are sent as an array.
            var input = new TriggerInput
            {
                Name = name,
                Source = m_selectPoint.DeviceName,
                PointId = m_selectPoint.Id,
                Condition = m_conditionSelect.Id,
                ParamA = paramA,
                ParamB = paramB,
                Content = content,
                Status = 1,
                Level = m_levelSelect.Id,
                PushMode = iModle,
                liaisons = m_selectUsers.ToArray()
            };

            try
            {
                var response = await ApiClient.GetInstance().AddTriggerAsync(input);
                if (response.Status == Api.Response.ResponseStatus.Normal)
                {
                    // The page pops before the success message is shown; any other status shows
                    // the server message and keeps the form open.
                    await Navigation.PopAsync();
                    DependencyService.Get<IMessage>().ShortAlert("添加成功");
                }
                else
                    DependencyService.Get<IMessage>().ShortAlert(response.Msg);
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void CheckAlm_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
        }

        /// <summary>
        /// Builds the push-mode bit string with the email checkbox as the high digit and the
        /// message checkbox as the low digit, so the result is always two characters long.
        /// </summary>
        private string GetAmlModel()
        {
            var iModel = "";
            if (check_email.IsChecked)
                iModel = iModel + "1";
            else
                iModel = iModel + "0";

            if (check_mesg.IsChecked)
                iModel = iModel + "1";
            else
                iModel = iModel + "0";
            return iModel;
        }
    }
}
