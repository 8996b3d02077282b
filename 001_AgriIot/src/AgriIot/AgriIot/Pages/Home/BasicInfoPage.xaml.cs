/*
 * Shows one device's basic information and routes edits and gateway actions for it. On the first
 * appearance, or whenever IsDataReUpdate is set, RequestDeviceInfoAsync fetches the device from
 * ApiClient and caches it in m_deviceInfo. It fills the labels and shows or hides rows depending
 * on whether TypeId is 0 and whether CommonCache's advanced mode is on. Tap handlers read that
 * cached device to open modify pages, passing this instance so those pages can set IsDataReUpdate
 * and force a reload. Other handlers look up gateway data, restart the gateway, toggle networking
 * or open the network-card details.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Common;
using AgriIot.Serve;
using AgriIot.Pages.Home.Modify;

namespace AgriIot.Pages.Home
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BasicInfoPage : ContentPage, IDataUpdatable
	{

		/// <summary>
		/// Stays 0 until the first load attempt finishes, then 1 for the page's lifetime; read and
		/// written with Thread volatile calls.
		/// </summary>
		int m_dataLoad;		// 防止重复加载数据
		private readonly int m_deviceId = 0;			// 设备唯一ID
		IotDevice m_deviceInfo = null;	// 缓存设备信息
		/// <summary>
		/// Built by RequestWGLine from whichever gateway endpoint matches TypeId, then handed to
		/// GetInitModifyPage.
		/// </summary>
		TzSettingModel m_currentTZGateway = null;
		public bool IsDataReUpdate { get; set; }
		string m_createdTime = string.Empty;//创建时间

		public BasicInfoPage(int id)
		{
			InitializeComponent();
			m_deviceId = id;
		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();

			// RequestDeviceInfoAsync catches its own exceptions, so the flag becomes 1 even after
			// a failed request; only IsDataReUpdate triggers another load after that.
			if (Thread.VolatileRead(ref m_dataLoad) == 0 || IsDataReUpdate)
			{
				await RequestDeviceInfoAsync();

				Thread.VolatileWrite(ref m_dataLoad, 1);

				// 该属性置为false
				IsDataReUpdate = false;
			}
		}

		/// <summary>
		/// 请求设备的信息
		/// </summary>
		/// <returns></returns>
		private async Task RequestDeviceInfoAsync()
		{
			try
			{
				// Status 0 fills the page; -2 clears the login flag and pops to the root page; -10
				// shows a network toast; any other status changes nothing.
				var result = await ApiClient.GetInstance().GetDeviceInfoAsync(m_deviceId);
				if (result != null && result.Status == 0)
				{
					m_deviceInfo = result.Result;

					// 设置相关值
					lblDeviceCode.Text = m_deviceInfo.ComCode;
					lblDeviceName.Text = m_deviceInfo.Name;
					   
					DateTime dt;
					// Keeps only the date part in yyyy-MM-dd form, parsed with the current
					// culture; an unparsable value yields an empty string.
					this.m_createdTime = DateTime.TryParse(m_deviceInfo.CreateTime, out dt) ? dt.ToString("yyyy-MM-dd") : string.Empty;

						lblDeviceName.Text = m_deviceInfo.Name;
						lblDeviceType.Text = m_deviceInfo.DeviceType;
						// TypeId 0 shows the GPRS row and hides the networking switch; advanced
						// mode adds the frequency, restart and SLOffAlmLmt rows with their
						// separators.
						if (m_deviceInfo.TypeId == 0)
						{
							IsNetworking.IsVisible = false;
							lblGateway.Text = "水肥机";
							lblGetdeviceInit.Text = "网关信息";
							gprs_info.IsVisible = true;
							gprs_line.IsVisible = true;
							if (CommonCache.GetInstance().IsAdvancedMode)
							{
                                StackFrequency.IsVisible = true;
                                FrePoint_line.IsVisible = true;
                                StackRestartd.IsVisible = true;
                                Gateway_line.IsVisible = true;
                                SLOffAlmLmt.IsVisible = true;
                                sloff_line.IsVisible = true;
                            }
							else
							{
								StackFrequency.IsVisible = false;
								FrePoint_line.IsVisible = false;
								StackRestartd.IsVisible = false;
								Gateway_line.IsVisible = false;
								SLOffAlmLmt.IsVisible = false;
						    	sloff_line.IsVisible = false;
							}

						}
						else
						{
							gprs_info.IsVisible = false;
							gprs_line.IsVisible = false;
							StackFrequency.IsVisible = false;
							FrePoint_line.IsVisible = false;
							StackRestartd.IsVisible = false;
							Gateway_line.IsVisible = false;
							// For any other TypeId the GPRS, frequency and restart rows are always
							// hidden; advanced mode only decides the networking switch and
							// SLOffAlmLmt rows.
							if (CommonCache.GetInstance().IsAdvancedMode)
							{
								IsNetworking.IsVisible = true;
								SLOffAlmLmt.IsVisible = true;
								sloff_line.IsVisible = true;
							}
							else
							{
								IsNetworking.IsVisible = false;
								SLOffAlmLmt.IsVisible = false;
								sloff_line.IsVisible = false;
							}
						}
					lblProtocol.Text = m_deviceInfo.Protocol;
					lbl_cycle.Text = m_deviceInfo.Cycle.ToString();
					swNetwork.IsToggled = m_deviceInfo.IsNetwork;
					// The image source is replaced only when a non-empty path arrives, so the XAML
					// default stays otherwise.
					if (!string.IsNullOrEmpty(m_deviceInfo.Image))
					{
						rriDevImage.Source = m_deviceInfo.Image;
					}
				}
				else if (result.Status == -2)
				{
					await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
					CommonCache.GetInstance().Islogin = false;
					await Navigation.PopToRootAsync();
				}
				else if (result.Status == -10)
				{
					DependencyService.Get<IMessage>().ShortAlert("网络异常");
				}
			}
			catch (Exception)
			{
				DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
			}
		}

		private void IbtnBack_Click(object sender, EventArgs e)
		{
			Navigation.PopAsync();
		}

		private void OffAlmLmt_Tapped(object sender, EventArgs e)
		{// 采集周期
			if (m_deviceInfo == null) return;
			// Passes the current cycle and this page, so the edit page starts from the cached
			// value and can flag a reload.
			Navigation.PushAsync(new AcqCycleModifyPage(m_deviceId, m_deviceInfo.Cycle, this));
		}


		private void DeviceName_Tapped(object sender, EventArgs e)
		{// 设备名称
			if (m_deviceInfo == null) return;
			Navigation.PushAsync(new NameModifyPage(m_deviceId, m_deviceInfo.Name, this));
		}

		private async void GetdeviceInit_Tapped(object sender, EventArgs e)
		{//设备信息 
			indicator.IsRunning = true;
			// On failure RequestWGLine stops the indicator itself; on success it is stopped here
			// before navigating.
			if (await RequestWGLine())
			{
				indicator.IsRunning = false;
				bool flag = false;
				// The flag tells GetInitModifyPage which TzSettingModel fields were filled: true
				// for the TypeId 0 layout.
				if (m_deviceInfo.TypeId == 0)
				{
					flag = true;
				}
                await Navigation.PushAsync(new GetInitModifyPage(m_deviceInfo.Name, flag,m_currentTZGateway));
			}
			else
			{
				DependencyService.Get<IMessage>().ShortAlert("设备不在线");
			}
		}
		/// <summary>
		/// 获取设备的网关
		/// </summary>
		private async Task<bool> RequestWGLine()
		{
            try
			{
				// The two types use different endpoints and fill different fields. Non-zero types
				// get a single FrePoint plus signal, channel, power and temperature; type 0 gets
				// FrePoint1–4 and NetCard. Returns true only for Status 0 with the device online.
				if (m_deviceInfo.TypeId != 0)
				{//tz网关
					var tempform = await ApiClient.GetInstance().GetTZDeviceAsync(m_deviceId);
					if (tempform.Status == 0)
					{ //tz网关的设备
						TzDeviceEx deviceEx = tempform.Result;
						//判断是否在线
						if (!deviceEx.IsOnline)
						{
							DependencyService.Get<IMessage>().ShortAlert("设备不在线");
							wangka_indicator.IsRunning = false;
							indicator.IsRunning = false;
							return false;
						}
						// m_currentTZGateway is replaced only on success, so a failed lookup
						// leaves the previous model in place.
						m_currentTZGateway = new TzSettingModel
						{
							IsOnline = deviceEx.IsOnline,
							GatewayMac = deviceEx.GatewayMac,
							FrePoint = deviceEx.FrePoint,
							Signal = deviceEx.Signal,
							Channel = deviceEx.Channel,
							Power = deviceEx.Power,
							Version = deviceEx.Version,
							Temperature = deviceEx.Temperature

						};//结束

						return true;
					}

					indicator.IsRunning = false;
					wangka_indicator.IsRunning = false;
					return false;
				}
				else
				{//水肥机
					//判断是否在线
					var result = await ApiClient.GetInstance().GetDevicegatewayAsync(m_deviceId);
					if (result.Status == 0)
					{
						TzGatewayEx TzGatewayEx = result.Result;
						//判断是否在线
						if (!TzGatewayEx.IsOnline)
						{
							DependencyService.Get<IMessage>().ShortAlert("设备不在线");
							indicator.IsRunning = false;
							wangka_indicator.IsRunning = false;
							return false;
						}
                        m_currentTZGateway = new TzSettingModel()
                        {
                            IsOnline=TzGatewayEx.IsOnline,
                            FrePoint1=TzGatewayEx.FrePoint1,
                            FrePoint2=TzGatewayEx.FrePoint2,
                            FrePoint3=TzGatewayEx.FrePoint3,
                            FrePoint4=TzGatewayEx.FrePoint4,
                            Version=TzGatewayEx.Version,
                            NetCard=TzGatewayEx.NetCard
                        };
						return true;
					}
					indicator.IsRunning = false;
					wangka_indicator.IsRunning = false;
					return false;


				}
			}
			catch (Exception)
			{
				indicator.IsRunning = false;
				wangka_indicator.IsRunning = false;
				DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
			}

			return false;
		}
		private async void Restartd_Tapped(object sender, EventArgs e)
		{//设备重启
			// Levels above 3 are refused; levels 0 through 3 may restart.
			if (ApiClient.GetInstance().Level > 3)
			{
				await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
				return;
			}
			try
			{

				if (await DisplayAlert(string.Empty, "重启网关?", "是", "否"))
				{
					var result = await ApiClient.GetInstance().ModifyRestartdAsync(m_deviceId);
					if (result.Status == 0)
					{
						// A success toast appears only when Msg is null; Status 0 with a message
						// shows nothing.
						if (result.Msg == null)
						{
							DependencyService.Get<IMessage>().ShortAlert("网关重启成功");
						}
					}
					else
					{
						DependencyService.Get<IMessage>().ShortAlert("网关重启失败");
					}
				}
			}
			catch (Exception)
			{
				DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
			}

		}

		private async void Switch_Tapped(object sender, EventArgs e)
		{
			if (ApiClient.GetInstance().Level > 3)
			{
				await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
				return;
			}
			// The running indicator doubles as a busy flag, so taps during a pending request are
			// rejected.
			if (indicators.IsRunning == true)
			{
				DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
			}
			else
			{
				try
				{
					indicators.IsRunning = true;
					// Sends the negation of the current switch state and flips the switch only
					// after Status 0. On failure or exception it keeps its previous value.
					var result = await ApiClient.GetInstance().ModifyDeviceNetworkAsync(m_deviceId, !swNetwork.IsToggled);
					if (result.Status == 0)
					{

						swNetwork.IsToggled = !swNetwork.IsToggled;

						indicators.IsRunning = false;

						// The message wording depends on lblGateway. Of the two texts checked
						// here, only the one set for TypeId 0 is assigned in this page.
						if (lblGateway.Text == "组网")
						{
							if (swNetwork.IsToggled)
							{
								await DisplayAlert(string.Empty, "组网成功", "确定");
							}
							else
							{
								await DisplayAlert(string.Empty, "删除组网成功", "确定");
							}

						}
						else if (lblGateway.Text == "水肥机")
						{
							if (swNetwork.IsToggled)
							{
								await DisplayAlert(string.Empty, "开启成功", "确定");
							}
							else
							{
								await DisplayAlert(string.Empty, "关闭成功", "确定");
							}
						}
					}
					else
					{
						indicators.IsRunning = false;
						await DisplayAlert("提示", result.Msg, "确定");
					}
				}
				catch (Exception)
				{
					indicators.IsRunning = false;
					wangka_indicator.IsRunning = false;
					DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
				}
			}
		}

		private void FrePoint_Tapped(object sender, EventArgs e)
		{//更改频点
			Navigation.PushAsync(new FrePointModifyPage(this.m_deviceId));
		}



		private async void gprs_info_Tapped(object sender, EventArgs e)
		{
			wangka_indicator.IsRunning = true;
			try
			{
				// The request is made only for TypeId 0, the only type whose GPRS row is made
				// visible.
				if (m_deviceInfo.TypeId == 0)
				{//水肥机
					var result = await ApiClient.GetInstance().GetDeviceNetCardAsync(m_deviceId);
					if (result.Status == 0)
					{
						string TheWangKaBiaoHao = result.Result;
						// An empty or whitespace-only card number is treated as missing and no
						// page is opened.
						if (!string.IsNullOrWhiteSpace(TheWangKaBiaoHao))
						{
							await Navigation.PushAsync(new GPRSDetailPage(TheWangKaBiaoHao));
						}
						else
						{
							DependencyService.Get<IMessage>().ShortAlert("物联网卡编号不存在");
						}
					}
					wangka_indicator.IsRunning = false;
				}
			}
			catch (Exception)
			{
				wangka_indicator.IsRunning = false;
				DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
			}
		}

		private void SetInfo_Tapped(object sender, EventArgs e)
		{
            // Hands over the whole cached device object rather than its id.
            Navigation.PushAsync(new AddressModifyPage(m_deviceInfo));
        }
	}
}
