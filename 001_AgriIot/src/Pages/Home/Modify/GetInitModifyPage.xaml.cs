using System;
using AgriIot.Api.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Modify
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GetInitModifyPage : ContentPage
    {
        /// <summary>
        /// Assigned once in the constructor; ReloadDatas reads every label value from it, so it
        /// must be set before that call.
        /// </summary>
        private TzSettingModel m_currentModel;
        public GetInitModifyPage(string name, bool isShowGateway, TzSettingModel setModel)
        {
            // Must run first, because the named labels and sections don't exist until the XAML
            // loads.
            InitializeComponent();
            LblDeviceName.Text = name;
            m_currentModel = setModel;

            // Exactly one of the gateway and device sections is visible at a time.
            if (isShowGateway)
            {
                GatewayEx.IsVisible = true;
                DeviceEx.IsVisible = false;
            }
            else
            {
                DeviceEx.IsVisible = true;
                GatewayEx.IsVisible = false;
            }
            // Runs after m_currentModel is assigned; a null setModel would throw on the first
            // property read.
            ReloadDatas();
        }

        private void ReloadDatas()
        {
            lblIsOnline.Text = m_currentModel.IsOnline.ToString();
            lblMac.Text = m_currentModel.GatewayMac;
            lblFrePoint.Text = m_currentModel.FrePoint.ToString();
            // For example, a Signal of -70 displays as "-70 dBm".
            lblSignal.Text = m_currentModel.Signal.ToString()+" dBm";
            lblChannel.Text = m_currentModel.Channel.ToString();
            // Only Power codes 0, 1 and 2 have text; any other value leaves lblPower unchanged.
            switch (m_currentModel.Power)
            {
                case 0:
                    lblPower.Text = "低";
                    break;
                case 1:
                    lblPower.Text = "正常";
                    break;
                case 2:
                    lblPower.Text = "充足";
                    break;
                default:
                    break;
            }

            lblVersion.Text = m_currentModel.Version;
            lblTemperature.Text = m_currentModel.Temperature.ToString()+"℃";

            // All four frequency labels are filled whichever section is visible.
            lblFrePoint1.Text = m_currentModel.FrePoint1.ToString();
            lblFrePoint2.Text = m_currentModel.FrePoint2.ToString();
            lblFrePoint3.Text = m_currentModel.FrePoint3.ToString();
            lblFrePoint4.Text = m_currentModel.FrePoint4.ToString();

            lblNetCard.Text = m_currentModel.NetCard;

        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // The returned task isn't awaited.
            Navigation.PopAsync();
        }

    }
}
