/*
 * Shows the sub-devices under one gateway and lets the user add or delete them. On first
 * appearance it loads in order: the protocols, the device types, the templates for the chosen
 * protocol and type pair, and then the device list. A `m_dataLoad` flag keeps that load from being
 * skipped or repeated. One shared popup list (`type_listview`) shows protocols, device types or
 * templates, depending on which entry took focus, and its tap handler tells them apart by item
 * type. Confirm builds an input from the current selections, posts it, and reloads the list.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Serve;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Gateway
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GatewaySubDevicesPage : ContentPage, IDataUpdatable
	{
		#region Fields
		/// <summary>
		/// Set once the page starts leaving, so a second back press can't pop twice; read and
		/// written under a lock on the page.
		/// </summary>
		private bool m_disposed;
		/// <summary>
		/// Stays 0 until the whole first-appearance load has finished, then becomes 1; accessed
		/// through Interlocked.
		/// </summary>
		private int m_dataLoad;
		private int m_deviceId;

		private DeviceType m_currentDevType;									// 当前选择的设备类型及其ID
		private DataTempletBrif m_currentTemplate;								// 当前选择的模版
		private Protocol m_currentProtocol;										// 当前选择的协议
		private DRANOROGatewayModel m_currentGateway;								// 当前网关信息

		private readonly ObservableCollection<DeviceBaseModel> m_devicesList = new ObservableCollection<DeviceBaseModel>();
		private List<DeviceType> m_deviceTypeModels = new List<DeviceType>();	// 系统可用设备类型列表
		private readonly ConcurrentDictionary<int, DeviceBaseModel> m_dictionary = new ConcurrentDictionary<int, DeviceBaseModel>();
		private List<DataTempletBrif> m_templetDatas = new List<DataTempletBrif>();
		private List<Protocol> m_protocols = new List<Protocol>();
		#endregion // Fields

		#region Constructors
		/// <summary>
		/// model must be non-null: its Mac and Name are read here, and Mac is sent again with every
		/// device request.
		/// </summary>
		public GatewaySubDevicesPage(int devId, DRANOROGatewayModel model)
		{
			InitializeComponent();
			// Semi-transparent black backdrop (alpha 0.7) behind both popups.
			bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);

			m_deviceId = devId;
			m_currentGateway = model;
			entry_mac.Text = model.Mac;
			entry_name.Text = model.Name;
		}
		#endregion // Constructors

		#region Properties
		public bool IsDataReUpdate { get; set; }
		#endregion // Properties

		#region Events
		protected override async void OnAppearing()
		{
			base.OnAppearing();

			// CompareExchange with equal values is an atomic read. The flag is set only after all
			// four awaits, so if the page appears again before they finish, the load starts again.
			if (Interlocked.CompareExchange(ref m_dataLoad, 0, 0) == 0)
			{
				// Order matters: ReRequestUpdateViews needs both m_currentProtocol and
				// m_currentDevType, or it alerts and loads no templates.
				await RequestProtocolsData();		// 请求设备可用通讯协议数据
				await RequestDeviceTypeData();		// 请求设备类型数据

				await ReRequestUpdateViews();

				await RequestDevices();

				Interlocked.Exchange(ref m_dataLoad, 1);
			}
		}

		private async Task RequestDeviceTypeData()
		{
			try
			{
				// If the request fails or returns a non-zero status, the list stays empty and
				// m_currentDevType keeps its earlier value.
				m_deviceTypeModels.Clear();

				var result = await ApiClient.GetInstance().GetIotDeviceTypeAsync();
				if (result.Status == 0 && result.Result != null)
				{
					m_deviceTypeModels = result.Result.ToList();
					// With two or more types the second one becomes the default (three types gives
					// index 1); with one type it is index 0; with none the selection is unchanged.
					if (m_deviceTypeModels.Count > 1)
						m_currentDevType = m_deviceTypeModels[1];
					else if (m_deviceTypeModels.Count > 0)
						m_currentDevType = m_deviceTypeModels[0];
				}
			}
			catch (Exception)
			{
				indicator.IsRunning = false;
				indicator.IsVisible = false;
				DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
			}

			// Runs on both the success and the failure path, so the indicator is always hidden
			// afterwards.
			indicator.IsVisible = false;
			indicator.IsRunning = false;
		}

		private async Task RequestDevices()
		{
			try
			{
				var result = await ApiClient.GetInstance().GetWaterFertilizerGatewayDevicesAsync(m_deviceId, m_currentGateway.Mac, 1, 1000);
				if (result.Status == 0 && result.Result != null)
				{
					var devices = result.Result;
					if (m_dictionary.Keys != null)
					{
						List<DeviceBaseModel> devList = new List<DeviceBaseModel>();
						foreach (var iotDevice in devices)
						{
							// Only these five fields are copied into new DeviceBaseModel rows.
							devList.Add(new DeviceBaseModel
							{
								Id = iotDevice.Id,
								ComCode = iotDevice.ComCode,
								Name = iotDevice.Name,
								DeviceType = iotDevice.DeviceType,
								TypeId = iotDevice.TypeId,
							});
						}

						// Setting null first clears the old rows before the new list is bound.
						lvw_devices.ItemsSource = null;
						lvw_devices.ItemsSource = devList;
					}
					else
						lvw_devices.ItemsSource = null;
				}
			}
			catch (Exception)
			{
				DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
			}
		}

		/// <summary>
		/// Clears the template text and list first. On success the first template is selected, and
		/// an empty result sets it to null so Confirm refuses. bList decides whether the popup list
		/// shows the templates.
		/// </summary>
		private async Task RequestDeviceTempletsData(int devtypeId, string protocol, bool bList)
		{
			try
			{
				entry_templet.Text = "";
				m_templetDatas.Clear();

				var result = await ApiClient.GetInstance().GetIotDeviceTypeTempletsAsync(devtypeId, protocol);
				if (result.Status == 0 && result.Result != null)
				{
					m_templetDatas = result.Result.ToList();
					if (m_templetDatas.Count > 0)
					{
						m_currentTemplate = m_templetDatas[0];
						entry_templet.Text = m_currentTemplate.Name;
					}
					else
						m_currentTemplate = null;
				}

				if (bList)
				{
					type_listview.ItemsSource = null;
					type_listview.ItemsSource = m_templetDatas;
				}
			}
			catch (Exception)
			{
				DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
			}
		}

		private async Task RequestProtocolsData()
		{
			try
			{
				m_protocols.Clear();

				var result = await ApiClient.GetInstance().GetIotDeviceProtocolsAsync();
				if (result.Status == 0 && result.Result != null)
				{
					m_protocols = result.Result.ToList();
					foreach (var pl in m_protocols)
					{
						// Matching ignores case through ToUpper; if several names match, the last
						// one wins; if none match, m_currentProtocol keeps its previous value
						// (null on the first load).
						if (pl.Name.ToUpper() == "TZ")           // 默认选择 TZ 协议
							m_currentProtocol = pl;
					}
				}
			}
			catch (Exception)
			{
				DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
			}
		}

		/// <summary>
		/// Tapping the backdrop closes the add popup and the selection list together.
		/// </summary>
		private void SlBackground_Tapped(object sender, EventArgs e)
		{
			bgStack.IsVisible = false;
			groupView.IsVisible = false;
			device_popview.IsVisible = false;

			typeGroupStack.IsVisible = false;
			type_listview.IsVisible = false;
		}

		private void IbtnBack_Click(object sender, EventArgs e)
		{
			lock (this)
			{
				if (m_disposed)
					return;

				// PopAsync is not awaited; the flag is set right after starting it.
				Navigation.PopAsync();
				m_disposed = true;
			}
		}

		protected override bool OnBackButtonPressed()
		{
			lock (this)
			{
				if (m_disposed)
					return true;

				// After the first press, later hardware back presses are swallowed by returning
				// true.
				m_disposed = true;
			}

			return base.OnBackButtonPressed();
		}

		/// <summary>
		/// Opens the popup with empty name and MAC fields, then refreshes the protocol and type
		/// text and the default template.
		/// </summary>
		private async void AddDevices_Tapped(object sender, EventArgs e)
		{
			ShowPopAddDevice(true);
			await ReRequestUpdateViews(false);
		}

		/// <summary>
		/// Stops at the first missing selection with an alert. Otherwise it reloads the templates,
		/// which resets the current template to the first one returned.
		/// </summary>
		private async Task ReRequestUpdateViews(bool bList = false)
		{
			if (m_currentProtocol != null)
			{
				entry_protocol.Text = m_currentProtocol.Description;
			}
			else
			{
				entry_protocol.Text = "";
				DependencyService.Get<IMessage>().ShortAlert("请选择协议");
				return;
			}

			if (m_currentDevType != null)
			{
				entry_type.Text = m_currentDevType.Name;
			}
			else
			{
				entry_type.Text = "";
				DependencyService.Get<IMessage>().ShortAlert("请选择设备类型");
				return;
			}

			await RequestDeviceTempletsData(m_currentDevType.Id, m_currentProtocol.Name, bList);
		}

		private void ShowPopAddDevice(bool bShow)
		{
			bgStack.IsVisible = bShow;
			groupView.IsVisible = bShow;

			device_popview.IsVisible = bShow;

			if (bShow)
			{
				device_name.Text = "";
				device_mac.Text = "";

			}
		}

		/// <summary>
		/// Uses the same backdrop and groupView as the add popup, so the list sits over the
		/// still-visible add form.
		/// </summary>
		private void ShowPopDeviceTypeList(bool bShow)
		{
			bgStack.IsVisible = bShow;
			groupView.IsVisible = bShow;

			typeGroupStack.IsVisible = bShow;
			type_listview.IsVisible = bShow;
		}

		/// <summary>
		/// One list hosts three item kinds, checked as DeviceType, then DataTempletBrif, then
		/// Protocol. Changing the type or protocol reloads the templates, so the template choice
		/// resets; picking a template reloads nothing.
		/// </summary>
		private async void type_listview_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			typeGroupStack.IsVisible = false;
			type_listview.IsVisible = false;

			var deviceType = e.Item as DeviceType;
			if (deviceType != null)
			{
				m_currentDevType = deviceType;
				entry_type.Text = m_currentDevType.Name;
				await ReRequestUpdateViews();
			}
			else
			{
				var deviceTemplete = e.Item as DataTempletBrif;
				if (deviceTemplete != null)
				{
					m_currentTemplate = deviceTemplete;
					entry_templet.Text = m_currentTemplate.Name;
				}
				else
				{
					var protocol = e.Item as Protocol;
					if (protocol != null)
					{
						m_currentProtocol = protocol;
						entry_protocol.Text = m_currentProtocol.Description;
						await ReRequestUpdateViews();
					}
				}
			}
		}

		private void Protocol_Focused(object sender, FocusEventArgs e)
		{
			// The entry only acts as a picker trigger, so the keyboard is hidden.
			DependencyService.Get<IKeyboardHelper>().HideKeyboard();

			ShowPopDeviceTypeList(true);
			type_listview.ItemsSource = null;
			type_listview.ItemsSource = m_protocols;
		}

		private void Type_Focused(object sender, FocusEventArgs e)
		{
			DependencyService.Get<IKeyboardHelper>().HideKeyboard();

			ShowPopDeviceTypeList(true);
			type_listview.ItemsSource = null;
			type_listview.ItemsSource = m_deviceTypeModels;
		}

		private async void Templet_Focused(object sender, FocusEventArgs e)
		{
			DependencyService.Get<IKeyboardHelper>().HideKeyboard();

			ShowPopDeviceTypeList(true);

			// Templates are fetched fresh on every focus and shown in the list because bList is
			// true.
			await ReRequestUpdateViews(true);
		}

		private async void Entry_Confirm_Clicked(object sender, EventArgs e)
		{
			// The popup closes before validation. Checks run name, MAC, type, protocol, template,
			// and the first failure alerts and stops.
			ShowPopAddDevice(false);

			var name = device_name.Text;
			if (string.IsNullOrEmpty(name))
			{
				DependencyService.Get<IMessage>().ShortAlert("设备名称输入有误，请重新输入");
				return;
			}

			var mac = device_mac.Text;
			if (string.IsNullOrEmpty(mac))
			{
				DependencyService.Get<IMessage>().ShortAlert("设备MAC输入有误，请重新输入");
				return;
			}

			if (m_currentDevType == null)
			{
				DependencyService.Get<IMessage>().ShortAlert("设备类型有误，请重新选择");
				return;
			}

			if (m_currentProtocol == null)
			{
				DependencyService.Get<IMessage>().ShortAlert("设备协议有误，请重新选择");
				return;
			}

			if (m_currentTemplate == null)
			{
				DependencyService.Get<IMessage>().ShortAlert("设备模板有误，请重新选择");
				return;
			}

			// The protocol is not sent; it only decided which templates were offered, and the
			// chosen template id is sent.
			var deviceInput = new DRANORODeviceInput
			{
				Gateway = m_currentGateway.Mac,
				Name = name,
				Mac = mac,
				TypeId = m_currentDevType.Id,
				TempletId = m_currentTemplate.Id
			};
			await RequestPostDevices(deviceInput);
		}

		private async Task RequestPostDevices(DRANORODeviceInput deviceInput)
		{
			try
			{
				var result = await ApiClient.GetInstance().PostWaterFertilizerGatewayDeviceAsync(m_deviceId, deviceInput);
				// Status 0 means success, then the list is reloaded from the server; otherwise the
				// server's Msg is shown.
				if (result.Status == 0)
				{
					ShowPopAddDevice(false);
					await RequestDevices();
					DependencyService.Get<IMessage>().ShortAlert("添加成功");
				}
				else
					DependencyService.Get<IMessage>().ShortAlert(result.Msg);
			}
			catch
			{
				DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
			}
		}

		private void Entry_Cancel_Clicked(object sender, EventArgs e)
		{
			ShowPopAddDevice(false);
		}

		private void IbtnGroupBack_Click(object sender, EventArgs e)
		{
			typeGroupStack.IsVisible = false;
			type_listview.IsVisible = false;
		}

		private async void RemovePoin_Tapped(object sender, EventArgs e)
		{
			// Users with Level above 3 are refused before any confirmation dialog.
			if (ApiClient.GetInstance().Level > 3)
			{
				await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");

				return;
			}

			// The row's ViewCell is found two parents above the tapped button, and the device
			// comes from its BindingContext.
			if (((ImageButton)sender).Parent.Parent is ViewCell cell)
			{
				var device = cell.BindingContext as DeviceBaseModel;
				if (device == null)
					return;

				var result1 = await DisplayAlert(string.Empty, "是否要删除设备?", "是", "否");
				if (result1)
				{
					try
					{
						// After a successful delete the whole list is fetched again rather than
						// the row being removed locally.
						var result = await ApiClient.GetInstance().DeleteDevicesAsync(device.Id);
						if (result.Status == 0)
						{
							await RequestDevices();
							DependencyService.Get<IMessage>().ShortAlert("删除成功");
						}
						else
							DependencyService.Get<IMessage>().ShortAlert(result.Msg);
					}
					catch
					{
						DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
					}
				}
			}
		}

		private void lvw_devices_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			if (e.Item is DeviceBaseModel model)
			{
				Navigation.PushAsync(
					new GatewaySubDeviceValvesPage(model));
			}

			// Clearing the selection lets the same row be tapped again; the push itself is not
			// awaited.
			lvw_devices.SelectedItem = null;
		}
		#endregion // Events
	}
}
