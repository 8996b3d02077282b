/*
 * Shows the number of real-time alarms as a badge on the alarm tab. Every appearance fetches the
 * alarm list through ApiClient and sets the badge to its count. After that, each "Alarm" message
 * sent by LoginPage raises the badge by one. The badge text in m_pageBingModel.Name doubles as the
 * running counter. m_dataLoad decides when the subscription is renewed, and m_disposed stops
 * increments while the page is hidden.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Common;
using AgriIot.DataLogic;
using AgriIot.Utils;
using Plugin.Badge.Abstractions;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainTabbedPage : TabbedPage
    {
        /// <summary>
        /// Zero means the next OnAppearing must call AddNotify. It is set to 1 after subscribing
        /// and set back to 0 by every handled alarm message.
        /// </summary>
        private int m_dataLoad;
        /// <summary>
        /// Name holds the current badge text, which the push handler parses and increments.
        /// </summary>
        private ConditionName m_pageBingModel = new ConditionName();
        private List<IotAlarm> m_alarmDatas = new List<IotAlarm>();
        /// <summary>
        /// True while the page is off screen, so pushes arriving then leave the badge untouched.
        /// </summary>
        private bool m_disposed;

        public MainTabbedPage()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The fetch runs on every appearance, so the badge is reset to the server's count
            // before any further pushes add to it.
            await RequestAlarmDatas();
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                AddNotify();

                Thread.VolatileWrite(ref m_dataLoad, 1);
            }

            m_disposed = false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            m_disposed = true;
        }

        protected override bool OnBackButtonPressed()
        {
            // Clears the login flag, and returning false lets the default back navigation go
            // ahead.
            CommonCache.GetInstance().Islogin = false;
            return false;
        }

        private void AddNotify()
        {
            // Unsubscribing first keeps a single handler when AddNotify runs again.
            MessagingCenter.Unsubscribe<LoginPage, MessagePushAlarm>(this, "Alarm");
            MessagingCenter.Subscribe<LoginPage, MessagePushAlarm>(this, "Alarm", (LoginPage sender, MessagePushAlarm model) =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (!m_disposed)
                        {
                            try
                            {
                                // For example, a Name of "5" becomes a badge of "6".
                                if (BitUtils.IsVoildInt(m_pageBingModel.Name))
                                {
                                    int num = Convert.ToInt32(m_pageBingModel.Name);
                                    num++;

                                    UpdateAlarmIcons(num);
                                }
                            }
                            catch
                            {
                                DependencyService.Get<AgriIot.Serve.IMessage>().ShortAlert("您的网络信号弱或网络异常");
                            }
                        }

                        // This reset happens even while hidden, so the next appearance subscribes
                        // again.
                        Thread.VolatileWrite(ref m_dataLoad, 0);
                    }
                });
            });
        }

        private async Task RequestAlarmDatas()
        {
            try
            {
                // The badge only changes when Status is 0, so a failed request leaves the old
                // badge text.
                m_alarmDatas.Clear();

                var result = await ApiClient.GetInstance().GetRealTimeAlarmAsync();
                if (result.Status == 0)
                {
                    var datas = result.Result;
                    if (datas != null)
                        m_alarmDatas.AddRange(datas);

                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        UpdateAlarmIcons(m_alarmDatas.Count);
                    });
                }
            }
            catch
            {
                DependencyService.Get<AgriIot.Serve.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void UpdateAlarmIcons(int num)
        {
            // For example, 150 shows as "99+" and 42 shows as "42".
            if (num > 99)
            {
                m_pageBingModel.Name = "99+";
            }
            else
            {
                m_pageBingModel.Name = num.ToString();
            }

            TabBadge.SetBadgeText(page_alarm, m_pageBingModel.Name);
        }
    }
}
