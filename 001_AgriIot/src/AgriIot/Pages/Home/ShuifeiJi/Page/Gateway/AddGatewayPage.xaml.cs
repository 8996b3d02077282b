/*
 * Lets the user add a gateway to the device whose id the page was given. Each time the page
 * appears it fetches a gateway list from the API and preselects its first entry. Three entries act
 * as pickers: focusing one fills a shared popup list, and b_gateway_type records which picker
 * opened it so the chosen item updates the right field. Saving checks the inputs in order, builds
 * a DRANOROGateway, posts it with the device id, then flags the parent for reload and pops the
 * page.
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
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Gateway
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddGatewayPage : ContentPage
    {
        //设备ID
        private int m_deviceId;

        /// <summary>
        /// Chosen link mode from the popup. Id 0 means a local serial port, which shows the port
        /// row and makes a port number required on save.
        /// </summary>
        private ConditionName m_selStatus;

        /// <summary>
        /// Parent page callback. IsDataReUpdate is set to true only after a successful add.
        /// </summary>
        private IDataUpdatable m_parentReload;
        //网关类别
        private ConditionName m_gatewayType;

        /// <summary>
        /// Set in Type_Focused and read in ConditionListview_ItemSelected, so a popup selection
        /// updates whichever picker opened the list.
        /// </summary>
        private ComConstants.DRANOROGatwayConditionType b_gateway_type;

        //网关列表
        private List<DRANOROGatewayBrif> m_gatewayBrif = new List<DRANOROGatewayBrif>();

        /// <summary>
        /// Chosen gateway. It is set to the first fetched item or by a popup pick, and saving stops
        /// with an alert while it is null.
        /// </summary>
        private DRANOROGatewayBrif m_selGatewayBrif;

        public AddGatewayPage(int devId, IDataUpdatable dataUpdatable)
        {
            InitializeComponent();
            m_parentReload = dataUpdatable;
            m_deviceId = devId;
        }

        /// <summary>
        /// Runs on every appearance, so the gateway list is fetched again each time the page comes
        /// back into view.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await RequestUnlinkedScreenGatewayData();
        }

        public async global::System.Threading.Tasks.Task RequestUnlinkedScreenGatewayData()
        {
            try
            {
                // Cleared before the request, so a failed or empty response leaves the popup list
                // empty rather than holding old entries.
                m_gatewayBrif.Clear();
                ArrayResult<DRANOROGatewayBrif> result = await ApiClient.GetInstance().GetWaterFertilizerGatewayUnlinkedScreenAsync();
                // Status 0 counts as success; any other status shows the server's Msg text.
                if (result.Status == 0)
                {
                    DRANOROGatewayBrif[] data = result.Result;
                    if (data != null)
                    {
                        m_gatewayBrif.AddRange(data);
                        // The first gateway is preselected, so saving can pass the gateway check
                        // even if the user never opens the gateway picker.
                        if (m_gatewayBrif.Count > 0)
                        {
                            m_selGatewayBrif = m_gatewayBrif[0];
                        }
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception)
            {
                // Any exception from the request, not only network errors, produces this alert.
                DependencyService.Get<IMessage>().ShortAlert( "您的网络信号弱或网络异常");
            }
        }

        //更新网关信息
        void UpdateGatewayInfo()
        {
            // Copies the chosen gateway's Mac and OfflineLimit into the entries, for example an
            // OfflineLimit of 30 becomes the text "30"; with no selection both fields are blanked.
            if (m_selGatewayBrif != null)
            {
                entry_mac.Text = m_selGatewayBrif.Mac;
                entry_offline.Text = m_selGatewayBrif.OfflineLimit.ToString();
            }
            else
            {
                entry_mac.Text = "";
                entry_offline.Text="";
            }

        }

        private void IbtnBack_Click(Object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        /// <summary>
        /// Only restyles the tapped label as blue and underlined; nothing else happens.
        /// </summary>
        private void NowWater_Tapped(Object sender, EventArgs e)
        {
            Label cmd = sender as Label;
            if (cmd != null)
            {
                cmd.TextColor = Color.Blue;
                cmd.TextDecorations = TextDecorations.Underline;
            }
        }

        /// <summary>
        /// Checks run in a fixed order: name, gateway, link mode, port (only for mode 0), then
        /// gateway type. The first failure shows an alert and returns before any request is sent.
        /// </summary>
        private async void BtnSave_Click(Object sender, EventArgs e)
        {
            String name = entry_name.Text;
            if (String.IsNullOrEmpty(name))
            {
                DependencyService.Get<IMessage>().ShortAlert("地块名称输入有误，请重新输入");
                return;
            }

            if (m_selGatewayBrif == null)
            {
                DependencyService.Get<IMessage>().ShortAlert("网关Mac选择有误，请重新选择");
                return;
            }

            //网关MAC
            String mac = m_selGatewayBrif.Mac;
            if (m_selStatus == null)
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择链接方式");
                return;
            }
            // The chosen item's Id is sent to the server unchanged as the link mode.
            int linkMode = m_selStatus.Id;
            //本地串口号
            int serialPort = 0;
            //当串口号为本地时，才选择串口
            if (m_selStatus.Id == 0)
            {
                string sValue = entry_port.Text;
                // Text such as "3" becomes port 3. Empty text, or text that BitUtils.IsVoildInt
                // rejects, shows an alert and stops the save.
                if (!String.IsNullOrEmpty(sValue) && BitUtils.IsVoildInt(sValue))
                {
                    serialPort = Convert.ToInt32(sValue);
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert("本地串口号输入有误，请重新输入正整数");
                    return;
                }
            }

            //网关类别
            int gatewayType = 0;
            if (m_gatewayType == null)
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择网关类别");
                return;
            }
            // Both the stored selection and the entry's text must be present; the value sent comes
            // from m_gatewayType.Id.
            if (!String.IsNullOrEmpty(entry_gateway_type.Text))
            {
                gatewayType = Convert.ToInt32(m_gatewayType.Id);
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("网关类别配置有误，请重新配置");
                return;
            }
            // OfflineLimit comes from the selected gateway record, not from the text in
            // entry_offline.
            DRANOROGateway gateway = new DRANOROGateway
            {
                Name = name,
                Mac = mac,
                LinkMode = linkMode,
                SerialPort = serialPort,
                OfflineLimit = m_selGatewayBrif.OfflineLimit,
                Category = gatewayType
            };
            try
            {
                Result result = await ApiClient.GetInstance().AddWaterFertilizerGatewayAsync(m_deviceId, gateway);
                if (result.Status == 0)
                {
                    // Set before popping, so the flag is already in place when navigation returns
                    // to the parent page.
                    m_parentReload.IsDataReUpdate = true;
                    await Navigation.PopAsync();
                    // The success alert is shown after the page has been popped.
                    DependencyService.Get<IMessage>().ShortAlert("添加成功");
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /**
         * 选择遮罩背景点击事件
         */
        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowConditionPopView(false);
        }

        /// <summary>
        /// 显示、隐藏枚举弹窗
        /// </summary>
        private void ShowConditionPopView(bool show)
        {
            //是否显示
            if (show)
            {
                // All three views are always shown or hidden together: the mask, the popup
                // container and its content.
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
        }

        /// <summary>
        /// Hides the keyboard because these entries serve as pickers rather than text inputs. The
        /// popup opens first, then its list and mode are set by checking which entry raised the
        /// event.
        /// </summary>
        private void Type_Focused(Object sender, FocusEventArgs e)
        {
            //隐藏键盘
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            ShowConditionPopView(true);
            CustomEntry cmd = sender as CustomEntry;
            if (cmd != null)
            {
               if (cmd==this.entry_gateway_type)
                {
                    condition_listview.ItemsSource = ComConstants.DRANORO_Gateway_TypeList;
                    b_gateway_type = ComConstants.DRANOROGatwayConditionType.GatewayType;
                }
                else if (cmd==this.entry_linktype)
                {
                    condition_listview.ItemsSource = ComConstants.DRANORO_Gateway_LinkTypeList;
                    b_gateway_type = ComConstants.DRANOROGatwayConditionType.LinkType;
                }
                else if (cmd == this.entry_mac)
                {
                    // Gateway items are DRANOROGatewayBrif objects, not ConditionName, so their
                    // selection is handled apart from the switch below.
                    condition_listview.ItemsSource = m_gatewayBrif;
                    b_gateway_type = ComConstants.DRANOROGatwayConditionType.Gateway;
                }

            }
        }

        private void ConditionListview_ItemSelected(Object sender, SelectedItemChangedEventArgs e)
        {
            //先隐藏弹窗
            ShowConditionPopView(false);
            // ConditionName items are routed by the mode set when the popup opened. A gateway pick
            // fails this cast and falls through to the else branch.
            ConditionName condition = e.SelectedItem as ConditionName;
            if (condition != null)
            {

                switch (b_gateway_type)
                {
                    case ComConstants.DRANOROGatwayConditionType.GatewayType:
                        entry_gateway_type.Text = condition.Name;
                        m_gatewayType = condition;
                        break;
                    case ComConstants.DRANOROGatwayConditionType.LinkType:
                        entry_linktype.Text = condition.Name;
                        m_selStatus = condition;
                        // Changing the link mode also shows or hides the local port row right
                        // away.
                        UpdateLocalPortView(m_selStatus);
                        break;

                }
            }
            else
            {
                DRANOROGatewayBrif gateway = e.SelectedItem as DRANOROGatewayBrif;
                if (gateway != null)
                {
                    this.m_selGatewayBrif = gateway;
                    UpdateGatewayInfo();
                }
            }
        }

        private void UpdateLocalPortView(ConditionName status)
        {
            // Only link mode 0 shows the port row; any other Id hides it.
            if (status.Id != 0) // 本地:0
            {
                this.stack_port.IsVisible = false;
            }
            else
            {
                this.stack_port.IsVisible =true;
            }
        }

    }
}
