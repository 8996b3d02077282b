/*
 * Shows and edits one water-fertilizer gateway, binding the page to the model passed in and
 * offering navigation to its sub-devices. The constructor turns the model's numeric link mode and
 * category into ConditionName entries from the ComConstants lists. A shared pop-up list reports
 * its pick to ConditionListview_ItemSelected, and b_gateway_type decides whether the pick sets the
 * gateway type or the link type. Delete_Gateway_Tapped checks the user's level, asks for
 * confirmation and calls the API, then flags the parent page through IDataUpdatable so it reloads
 * once this page is popped.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AgriIot.Common;
using AgriIot.Serve;
using AgriIot.DataLogic;
using AgriIot.Api;
using AgriIot.Api.Models;
using GalaSoft.MvvmLight.Messaging;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Gateway
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GatewayInfoPage : ContentPage
    {
        private int         m_deviceId;
        /// <summary>
        /// The model is also the BindingContext, so XAML bindings read from the same object as the
        /// delete and sub-device calls.
        /// </summary>
        private DRANOROGatewayModel m_currentModel;
        private ConditionName m_selStatus;

        /// <summary>
        /// Parent page; setting its IsDataReUpdate flag tells it to reload after this page closes.
        /// </summary>
        private IDataUpdatable m_parentReload;
        ConditionName m_gatewayType;

        /// <summary>
        /// Says which field the shared pop-up list is filling.
        /// </summary>
        ComConstants.DRANOROGatwayConditionType b_gateway_type;

        public GatewayInfoPage(int devId, DRANOROGatewayModel model, IDataUpdatable dataUpdatable)
        {
            InitializeComponent();

            m_parentReload = dataUpdatable;

            m_deviceId = devId;
            this.BindingContext = model;
            m_currentModel = model;

            // Indexes are used only while below Count: with a three-entry list, LinkMode 2 picks
            // the third entry, while LinkMode 3 is skipped, leaving m_selStatus null and the port
            // row at its XAML visibility.
            if (ComConstants.DRANORO_Gateway_LinkTypeList.Count > model.LinkMode)
            {
                m_selStatus = ComConstants.DRANORO_Gateway_LinkTypeList[model.LinkMode];
                UpdateLocalPortView(m_selStatus);
            }


            if (ComConstants.DRANORO_Gateway_TypeList.Count > model.Category)
            {
                m_gatewayType = ComConstants.DRANORO_Gateway_TypeList[model.Category];
            }
        }


        protected override async void OnAppearing()
        {
            base.OnAppearing();
        }

        void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync(); 
        }

        private void NowWater_Tapped(object sender, EventArgs e)
        {
            var label = sender as Label;
            if (label != null)
            {
                label.TextColor = Color.Blue;
                label.TextDecorations = TextDecorations.Underline;
            }
        }

        void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowConditionPopView(false);
        }

        void ShowConditionPopView(bool show)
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
        }



        /// <summary>
        /// The local port row is shown only for the link type whose Id is 0.
        /// </summary>
        void UpdateLocalPortView(ConditionName status)
        {
            if (status.Id == 0)
            {
                stack_port.IsVisible = true;
            }
            else
            {
                stack_port.IsVisible = false;
            }
        }

        void ConditionListview_ItemSelected(object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            // The pop-up is closed before the pick is read, so it hides even when the item is not
            // a ConditionName.
            ShowConditionPopView(false);
            var condition = e.SelectedItem as ConditionName;
            if (condition != null)
            {
                if (b_gateway_type == ComConstants.DRANOROGatwayConditionType.GatewayType)
                {
                    entry_gateway_type.Text = condition.Name;
                    m_gatewayType = condition;
                }
                else if (b_gateway_type == ComConstants.DRANOROGatwayConditionType.LinkType)
                {
                    entry_linktype.Text = condition.Name;
                    m_selStatus = condition;
                    UpdateLocalPortView(m_selStatus);
                }
            }
        }

        async void Delete_Gateway_Tapped(object sender, EventArgs e)
        {
            // Users with a level above 3 are refused before any confirmation or API call.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            try
            {
                var result = await DisplayAlert(string.Empty, "是否要删除网关?", "是", "否");
                if (result)
                {
                    Result reuslt = await ApiClient.GetInstance().DeleteWaterFertilizerGatewayAsync(m_deviceId, m_currentModel.Id);
                    // Status 0 means the server deleted the gateway.
                    if (reuslt.Status == 0)
                    {
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {
                            // The flag is set before popping so the parent sees it on reappearing.
                            m_parentReload.IsDataReUpdate = true;
                            Navigation.PopAsync();
                            DependencyService.Get<IMessage>().ShortAlert("删除成功");
                        });

                    }
                    else
                    {
                        // On a failed delete the page still closes, and the server's Msg is shown.
                        await Navigation.PopAsync();
                        DependencyService.Get<IMessage>().ShortAlert(reuslt.Msg);
                    }
                }
                return;
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        void ImageButton_Clicked(object sender, EventArgs e)
        {
            // The sub-devices page receives the same device id and gateway model.
            Navigation.PushAsync(new GatewaySubDevicesPage(m_deviceId, m_currentModel));
        }
    }
}
