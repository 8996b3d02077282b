/*
 * Handles the taps on a device-control page. Selecting a list row or tapping a tile opens a detail
 * page, chosen by the bound model's type and its TypeId. Toggling a switch tile sends the inverse
 * of one control point's on/off state to the server. The toggle handlers share two things:
 * m_switchCount, a count of pending commands capped at four, and m_tokenSources, which maps a
 * point id to its timeout source. A command the server accepts raises the count and a busy flag on
 * the model, and a timeout callback lowers both again. Both back paths refuse to leave while the
 * count is above zero; otherwise they unsubscribe the Analog and Digital messages once, guarded by
 * m_disposed.
 */
using AgriIot.Api;
using AgriIot.Common;
using AgriIot.DataLogic;
using AgriIot.Pages.Device;
using AgriIot.Pages.Home.Device;
using AgriIot.Serve;
using System;
using System.Threading;
using Xamarin.Forms;

namespace AgriIot.Pages.Home.ShuifeiJi.Page
{
	// 购水设备和水费机
	public partial class DeviceControlPage : ContentPage
	{
      /// <summary>
      /// 设备列表项选择
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void LvwPoints_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // 进入设备详情	类型0
            if (e.SelectedItem is DeviceTypeModel deviceS0)
            {
                // Each branch tests the selected item against one model type and returns after
                // navigating, so the first matching pattern wins and reordering these checks can
                // change which page an item opens.
                Navigation.PushAsync(new DeviceInfoPage(deviceS0.Name, deviceS0.Id, deviceS0.TypeId, deviceS0.IsOnline));
                return;
            }

            // 进入设备详情	双控电动阀	类型10类型
            if (e.SelectedItem is TwoKZDeviceTypeList device10)
            {
                Navigation.PushAsync(new DeviceInfoPage(device10.Name, device10.Id, device10.TypeId, device10.IsOnline));
                return;
            }

            // 进入设备详情	单控电动阀反馈	类型13类型
            if (e.SelectedItem is ControlDeviceTypeList device13)
            {
                Navigation.PushAsync(new DeviceInfoPage(device13.Name, device13.Id, device13.TypeId, device13.IsOnline));
                return;
            }

            // 进入设备详情	无线电动阀反馈	类型	14
            if (e.SelectedItem is ThreeDeviceTypeList device14)
            {
                // For this model type only TypeIds 18, 4 and 31 open the generic detail page; 21
                // opens the dual-control page and any other TypeId falls to the bare return below.
                if (device14.TypeId == 18 || device14.TypeId == 4 || device14.TypeId == 31)
                {
                    Navigation.PushAsync(new DeviceInfoPage(device14.Name, device14.Id, device14.TypeId, device14.IsOnline));
                    return;
                }

				if (device14.TypeId == 21)
				{
					// This constructor takes the id before the name, the reverse of the
					// DeviceInfoPage argument order.
					Navigation.PushAsync(new ShuangKongDDInfoPage(device14.Id, device14.Name, device14.IsOnline));
					return;
				}
                
                // An unlisted TypeId leaves without navigating and without clearing the list
                // selection, because this return skips the reset at the end of the method.
                return;
            }

            // 进入设备详情	压力变送器	类型18
            if (e.SelectedItem is OneDeviceTypeList device18)
            {
                Navigation.PushAsync(new DeviceInfoPage(device18.Name, device18.Id, device18.TypeId, device18.IsOnline));
                return;
            }

            // 进入设备详情	开关/模拟电动阀反馈	类型	19
            if (e.SelectedItem is DeviceBaseModel device19)
            {
                // TypeIds 2, 48, 11, 12, 51 and 20 open the generic detail page, and so does the
                // fallback below, so in effect only TypeId 33 takes a different route.
                if (device19.TypeId == 2 || device19.TypeId == 48 || device19.TypeId == 11 || device19.TypeId == 12 || device19.TypeId == 51 || device19.TypeId == 20)
                {
                    Navigation.PushAsync(new DeviceInfoPage(device19.Name, device19.Id, device19.TypeId, device19.IsOnline));
                    return;
                }
                if (device19.TypeId == 33)
                {
                    // TypeId 33 opens the same weather-station page as the multi-element models
                    // further down, passing only id and name.
                    Navigation.PushAsync(new SixWarmHumidPointPage(device19.Id, device19.Name));
                    return;
                }

                Navigation.PushAsync(new DeviceInfoPage(device19.Name, device19.Id, device19.TypeId, device19.IsOnline));
                return;
            }

            // 进入设备详情	双控电动阀反馈	类型24
            if (e.SelectedItem is FourDeviceTypeList device24)
            {
                Navigation.PushAsync(new DeviceInfoPage(device24.Name, device24.Id, device24.TypeId, device24.IsOnline));
                return;
            }

            // 进入设备详情	六要素 六参数气象站
            if (e.SelectedItem is ManyDeviceDateList device22)
            {
                Navigation.PushAsync(new SixWarmHumidPointPage(device22.Id, device22.Name));
                return;
            }

            // Reached only when no pattern matched, which includes a null SelectedItem; every
            // matched branch returns first, so a matched row stays selected.
            lvw_devices.SelectedItem = null;
        }

        // 点击返回键
        private void IbtnBack_Click(object sender, EventArgs e)
        {
          // Locking on the page makes the pending check, the unsubscribe and the m_disposed update
          // one step for the two back handlers; the timeout callbacks do not take this lock.
          lock (this)
          {
			  //  任务正在执行
            if (m_switchCount > 0)
            {
                // While any command is pending, leaving is refused and the toast is the only
                // effect; nothing is unsubscribed.
                DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
                return;
            }
            // m_disposed lets the unsubscribe and pop happen once; a tap after it is set does
            // nothing.
            if (!m_disposed)
            {
              // MessagingCenter.Unsubscribe matches on sender type, payload type and message name,
              // so each of these three must match the subscription it is meant to remove.
              MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModelAnalog>(this, "Analog");
              MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModelDigital>(this, "Digital");
              Navigation.PopAsync();
              // PopAsync is started but not awaited, so the flag is set in the same locked step
              // right after navigation begins.
              m_disposed = true;
            }
          }
        }

        protected override bool OnBackButtonPressed()
        {
          // Returning true tells Xamarin.Forms the hardware back press is handled and the page
          // stays; returning the base result lets normal back navigation proceed.
          lock (this)
          {
			  //  任务正在执行
            if (m_switchCount > 0)
            {
                DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
                // Pending commands block the hardware back too, by reporting the press as handled.
                return true;
            }
            if (!m_disposed)
            {
              MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModelAnalog>(this, "Analog");
              MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModelDigital>(this, "Digital");
              m_disposed = true;
              // Only the first press that finds no pending work unsubscribes, marks the page
              // disposed and hands over to the base handler.
              return base.OnBackButtonPressed();
            }
          }
          // Once m_disposed is set, later presses are swallowed here instead of navigating back a
          // second time.
          return true;
        }

        // 操作单个设备类型0:开关
        async void DCFSwitch_Toggled(object sender, EventArgs e)
        {
            // Users whose Level is above 3 are refused; Level 3 or below may switch. Every toggle
            // handler below opens with this same gate.
            if(ApiClient.GetInstance().Level > 3)
            {
                // 您无权限进行此操作
                await DisplayAlert(string.Empty, "您无权限进行此操作","确定");
                return;
            }

            // At most four commands may be pending page-wide. The counter is raised only after the
            // server accepts a command, so a rejected request does not use a slot.
            if (m_switchCount >= 4)
            {
				//  设备操作超过最大数
                DependencyService.Get<IMessage>().ShortAlert("设备操作超过最大数");
                return;
            }

            // The sender must be an AbsoluteLayout whose BindingContext is the type-0 model;
            // anything else is ignored without a message.
            if (!(sender is AbsoluteLayout AbsouluteView))
            {
                return;
            }

            if (!(AbsouluteView.BindingContext is DeviceTypeModel point))
            {
                return;
            }

            if (!point.IsOnline)
            {
				//  设备离线，禁止操作
                await DisplayAlert(string.Empty, "设备离线，禁止操作","确定");
                return;
            }

            // Switching1 marks a command already sent for this point and still waiting for its
            // timeout; a second tap in that window is refused.
            if (point.Switching1)
            {
				//  设备正在操作
                DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                return;
            }

            // The value sent is the inverse of the current state: BooleanValue true sends "0",
            // false sends "1". BooleanValue itself is not changed here.
            var result = await ApiClient.GetInstance().SetPointValueAsync(point.PointId, point.BooleanValue ? "0" : "1");

            // A non-zero Status means the server rejected the command; its Msg is shown and no
            // counter, flag or timeout is set.
            if (result.Status != 0)
            {
                DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                return;
            }

            // Interlocked is used because the matching decrement runs in the timeout callback, off
            // the UI thread.
            Interlocked.Increment(ref m_switchCount);
            point.Switching1 = true;

            // The timeout length is multiplied by 1000 because this constructor takes
            // milliseconds: a length of 30 gives a 30000 ms timer, after which the token cancels.
            var cts = new CancellationTokenSource(DefineDeviceTypes.GetTimeoutLen(point.TypeId) * 1000);
            // The source is stored under the point id, so it can later be found by that id and is
            // removed by the same key when the callback fires.
            m_tokenSources.TryAdd(point.PointId, cts);
            // The callback runs when the timer cancels the token, or earlier if the source is
            // cancelled; it is the only path that undoes the increment and the busy flag set
            // above.
            cts.Token.Register(() =>
            {
                m_tokenSources.TryRemove(point.PointId, out var _);
                Interlocked.Decrement(ref m_switchCount);
                // The callback does not run on the UI thread, so the bound flag is reset through
                // BeginInvokeOnMainThread.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => point.Switching1 = false);
            });
        }

        // 单控电动阀反馈设备操作 类型13
        async void DampyaliFankuiSwitch_Toggled(object sender, EventArgs e)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                // 您无权限进行此操作
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            if (m_switchCount >= 4)
            {
                DependencyService.Get<IMessage>().ShortAlert("设备操作超过最大数");
                return;
            }

            if (!(sender is AbsoluteLayout AbsouluteView))
            {
                return;
            }

            // From here the steps match the type-0 handler, for ControlDeviceTypeList models using
            // PointId, BooleanValue and Switching1.
            if (!(AbsouluteView.BindingContext is ControlDeviceTypeList point))
            {
                return;
            }

            if (!point.IsOnline)
            {
				//  设备离线，禁止操作
                await DisplayAlert(string.Empty, "设备离线，禁止操作", "确定");
                return;
            }

            if (point.Switching1)
            {
				//  设备正在操作
                DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                return;
            }

            var result = await ApiClient.GetInstance().SetPointValueAsync(point.PointId, point.BooleanValue ? "0" : "1");

            if (result.Status != 0)
            {
                DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                return;
            }

            Interlocked.Increment(ref m_switchCount);
            point.Switching1 = true;

            var cts = new CancellationTokenSource(DefineDeviceTypes.GetTimeoutLen(point.TypeId) * 1000);
            m_tokenSources.TryAdd(point.PointId, cts);
            cts.Token.Register(() =>
            {
                m_tokenSources.TryRemove(point.PointId, out var _);
                Interlocked.Decrement(ref m_switchCount);
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => point.Switching1 = false);
            });
        }


        // 无线电源阀反馈设备类型14
        async void WuXianDDFSwitchThree_Toggled(object sender, EventArgs e)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                // 您无权限进行此操作
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            if (m_switchCount >= 4)
            {
				//  设备操作超过最大数
                DependencyService.Get<IMessage>().ShortAlert("设备操作超过最大数");
                return;
            }

            if (!(sender is AbsoluteLayout AbsouluteView))
            {
                return;
            }

            if (!(AbsouluteView.BindingContext is ThreeDeviceTypeList device))
            {
                return;
            }

            // IsSwitch false means a command for this device is pending. This check comes before
            // the online check, so a busy device reports busy even when it is offline.
            if (!device.IsSwitch)
            {
				//  设备正在操作
                DependencyService.Get<IMessage>().ShortAlert($"设备({device.Name})正在操作");
                return;
            }

            if (!device.IsOnline)
            {
				//  设备离线，禁止操作
                await DisplayAlert(string.Empty, "设备离线，禁止操作","确定");
                return;
            }

            if (device.Switching3)
            {
				//  设备正在操作
                DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                return;
            }

            // This handler drives the device's third point, ThreePointId with BooleanValueThree,
            // inverted in the same way.
            var result = await ApiClient.GetInstance().SetPointValueAsync(device.ThreePointId, device.BooleanValueThree ? "0" : "1");

            if (result.Status != 0)
            {
                DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                return;
            }

            Interlocked.Increment(ref m_switchCount);
            // Clearing IsSwitch refuses further taps on this device until the callback restores
            // it, while Switching3 marks the point itself.
            device.IsSwitch = false;
            device.Switching3 = true;

            var cts = new CancellationTokenSource(DefineDeviceTypes.GetTimeoutLen(device.TypeId) * 1000);
            m_tokenSources.TryAdd(device.ThreePointId, cts);
            cts.Token.Register(() =>
            {
                // Once the page is marked disposed, the callback returns at once: the entry stays
                // in m_tokenSources, the counter is not lowered and neither flag is reset.
                if (m_disposed)
                {
                    return;
                }
                m_tokenSources.TryRemove(device.ThreePointId, out var _);
                Interlocked.Decrement(ref m_switchCount);
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => { device.IsSwitch = true; device.Switching3 = false; });
            });
        }

        // 双控电动阀操作类型10
        async void ShuangkongDCFSwitch_Toggled(object sender, EventArgs e)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                // 您无权限进行此操作
                await DisplayAlert(string.Empty, "您无权限进行此操作","确定");
                return;
            }

            if (m_switchCount >= 4)
            {
                DependencyService.Get<IMessage>().ShortAlert("设备操作超过最大数");
                return;
            }

            if (!(sender is AbsoluteLayout AbsouluteView))
            {
                return;
            }

            if (!(AbsouluteView.BindingContext is TwoKZDeviceTypeList point))
            {
                return;
            }

            // IsSwitch is shared by both channels of this model, so a command pending on either
            // channel refuses taps on the other.
            if (!point.IsSwitch)
            {
                DependencyService.Get<IMessage>().ShortAlert($"设备({point.Name})正在操作");
                return;
            }

            if (!point.IsOnline)
            {
                await DisplayAlert(string.Empty, "设备离线，禁止操作","确定");
                return;
            }

            if (point.Switching1)
            {
				//  设备正在操作
                DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                return;
            }

            var result = await ApiClient.GetInstance().SetPointValueAsync(point.PointId, point.BooleanValue ? "0" : "1");
            if (result.Status != 0)
            {
                DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                return;
            }

            Interlocked.Increment(ref m_switchCount);
            // Two flags are set: IsSwitch for the whole device and Switching1 for the first
            // channel.
            point.IsSwitch = false;
            point.Switching1 = true;

            var cts = new CancellationTokenSource(DefineDeviceTypes.GetTimeoutLen(point.TypeId) * 1000);
            m_tokenSources.TryAdd(point.PointId, cts);
            cts.Token.Register(() =>
            {
                m_tokenSources.TryRemove(point.PointId, out var _);
                Interlocked.Decrement(ref m_switchCount);
                // Both flags are restored in one main-thread action, undoing the pair set after
                // the command was accepted.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => { point.Switching1 = false; point.IsSwitch = true; });
            });
        }

        // 双控电动阀操作类型10
        async void ShuangkongDCFSwitchTwo_Toggled(object sender, EventArgs e)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                // 您无权限进行此操作
                await DisplayAlert(string.Empty, "您无权限进行此操作","确定");
                return;
            }

            if (m_switchCount >= 4)
            {
                DependencyService.Get<IMessage>().ShortAlert("设备操作超过最大数");
                return;
            }

            if (!(sender is AbsoluteLayout AbsouluteView))
            {
                return;
            }

            if (!(AbsouluteView.BindingContext is TwoKZDeviceTypeList point))
            {
                return;
            }

            if (!point.IsSwitch)
            {
                DependencyService.Get<IMessage>().ShortAlert($"设备({point.Name})正在操作");
                return;
            }

            if (!point.IsOnline)
            {
                await DisplayAlert(string.Empty, "设备离线，禁止操作","确定");
                return;
            }

            if (point.Switching2)
            {
				//  设备正在操作
                DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                return;
            }

            // This is the second channel of the same model: PointIdTwo, BooleanValueTwo and
            // Switching2, with IsSwitch shared with the first-channel handler.
            var result = await ApiClient.GetInstance().SetPointValueAsync(point.PointIdTwo, point.BooleanValueTwo ? "0" : "1");
            if (result.Status != 0)
            {
                DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                return;
            }

            Interlocked.Increment(ref m_switchCount);
            point.IsSwitch = false;
            point.Switching2 = true;

            var cts = new CancellationTokenSource(DefineDeviceTypes.GetTimeoutLen(point.TypeId) * 1000);
            // Keyed by PointIdTwo, so each channel of one device can hold its own timeout entry.
            m_tokenSources.TryAdd(point.PointIdTwo, cts);
            cts.Token.Register(() =>
            {
                m_tokenSources.TryRemove(point.PointIdTwo, out var _);
                Interlocked.Decrement(ref m_switchCount);
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => { point.IsSwitch = true; point.Switching2 = false; });
            });
        }

        // 双控电动阀反馈操作类型24
        async void ShuangkongDDFSwitch_Toggled(object sender, EventArgs e)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                // 您无权限进行此操作
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            if (m_switchCount >= 4)
            {
                DependencyService.Get<IMessage>().ShortAlert("设备操作超过最大数");
                return;
            }

            if (!(sender is AbsoluteLayout AbsouluteView))
            {
                return;
            }

            // This binds ThreeDeviceTypeList and drives the first channel, PointId with
            // Switching1. Unlike the second-channel handler it neither checks nor clears IsSwitch,
            // so it is not held back by a pending second channel.
            if (!(AbsouluteView.BindingContext is ThreeDeviceTypeList point))
            {
                return;
            }

            if (!point.IsOnline)
            {
                await DisplayAlert(string.Empty, "设备离线，禁止操作", "确定");
                return;
            }

            if (point.Switching1)
            {
				//  设备正在操作
                DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                return;
            }

            var result = await ApiClient.GetInstance().SetPointValueAsync(point.PointId, point.BooleanValue ? "0" : "1");
            if (result.Status != 0)
            {
                DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                return;
            }

            Interlocked.Increment(ref m_switchCount);
            point.Switching1 = true;

            var cts = new CancellationTokenSource(DefineDeviceTypes.GetTimeoutLen(point.TypeId) * 1000);
            m_tokenSources.TryAdd(point.PointId, cts);
            cts.Token.Register(() =>
            {
                m_tokenSources.TryRemove(point.PointId, out var _);
                Interlocked.Decrement(ref m_switchCount);
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => point.Switching1 = false);
            });
        }

        // 双控电动阀反馈操作类型24
        async void ShuangkongDDFSwitchTwo_Toggled(object sender, EventArgs e)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                // 您无权限进行此操作
                await DisplayAlert(string.Empty, "您无权限进行此操作","确定");
                return;
            }

            if (m_switchCount >= 4)
            {
				//  设备操作超过最大数
                DependencyService.Get<IMessage>().ShortAlert("设备操作超过最大数");
                return;
            }

            if (!(sender is AbsoluteLayout AbsouluteView))
            {
                return;
            }

            if (!(AbsouluteView.BindingContext is ThreeDeviceTypeList point))
            {
                return;
            }

            if (!point.IsSwitch)
            {
				//  设备正在操作
                DependencyService.Get<IMessage>().ShortAlert($"设备({point.Name})正在操作");
                return;
            }

            if (!point.IsOnline)
            {
				//  设备离线，禁止操作
                await DisplayAlert(string.Empty, "设备离线，禁止操作","确定");
                return;
            }

            if (point.Switching2)
            {
				//  设备正在操作
                DependencyService.Get<IMessage>().ShortAlert($"设备({point.Name})正在操作");
                return;
            }

            // The second channel uses TwoPointId and BooleanValueTwo, inverted the same way.
            var result = await ApiClient.GetInstance().SetPointValueAsync(point.TwoPointId, point.BooleanValueTwo ? "0" : "1");
            if (result.Status != 0)
            {
                DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                return;
            }

            Interlocked.Increment(ref m_switchCount);
            point.IsSwitch = false;
            point.Switching2 = true;

            var cts = new CancellationTokenSource(DefineDeviceTypes.GetTimeoutLen(point.TypeId) * 1000);
            m_tokenSources.TryAdd(point.TwoPointId, cts);
            cts.Token.Register(() =>
            {
                // As in the type-14 handler, a page marked disposed skips the whole cleanup.
                if (m_disposed)
                {
                    return;
                }
                m_tokenSources.TryRemove(point.TwoPointId, out var _);
                Interlocked.Decrement(ref m_switchCount);
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => { point.IsSwitch = true; point.Switching2 = false; });
            });
        }

        // 进入开关详情页面
        private void Swichground_Tapped(object sender, EventArgs e)
        {
            if (!(sender is StackLayout stackLaout))
            {
                return;
            }

            // The tapped StackLayout must carry a DeviceBaseModel. The detail page opened here
            // takes its online flag from Status rather than IsOnline: Status 0 gives true, and
            // Status 1 or any other value gives false.
            if (!(stackLaout.BindingContext is DeviceBaseModel device))
            {
                return;
            }

            // 进入设备详情	开关/模拟电动阀反馈	类型	19
            Navigation.PushAsync(new DeviceInfoPage(device.Name, device.Id, device.TypeId, (device.Status == 0 ? true : false)));
        }
    }
}
