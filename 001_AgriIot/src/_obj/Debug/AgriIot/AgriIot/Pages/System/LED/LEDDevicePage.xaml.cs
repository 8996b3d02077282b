/*
 * Shows an LED device's regions and the points in each region. Every time the page appears, it
 * fetches each region's points from the API and wraps them in a RegionViewModel bound to the list
 * view. Regions are fetched one after another with ids 1 to the region count. A region whose
 * request fails or returns no points is left out. Deleting a point reloads every region. Tapping a
 * point, or a group's add button, opens another page that gets the current groups and the parent's
 * reload hook.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Serve;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.System.LED {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LEDDevicePage : ContentPage {
		/// <summary>
		/// Set under a lock on the first back press, so that a repeated tap does not pop the
		/// navigation stack twice.
		/// </summary>
		private bool m_disposed;
		private readonly int m_devId;
		private readonly string m_devName;
		private readonly int m_regionCount;
		private IDataUpdatable m_parentReload;
		/// <summary>
		/// Maps region id to its points; it is cleared and refilled on each reload.
		/// </summary>
		private readonly ConcurrentDictionary<int, LedRegionPoint[]> m_regionPointsDict = new ConcurrentDictionary<int, LedRegionPoint[]>();

		public LEDDevicePage(int ledId, string devName, int reginCount, IDataUpdatable dataReload) {
			InitializeComponent();
			m_devId = ledId;
			m_devName = devName;
			m_regionCount = reginCount;
			m_parentReload = dataReload;
		}

		protected override async void OnAppearing() {
			base.OnAppearing();
			lblTitle.Text = m_devName;
			await InitPageData();
		}

		/// <summary>
		/// With a region count of 3, regions 1, 2 and 3 are awaited in turn, and the view model is
		/// built only once all three are done.
		/// </summary>
		private async Task InitPageData() {
			m_regionPointsDict.Clear();
			int regionRowId = 0;
			for (int i = 0; i < m_regionCount; i++) {
				regionRowId++;
				await InitRegionPoints(regionRowId);
			}
			region_listview.BindingContext = new RegionViewModel(m_regionPointsDict);
		}

		private async Task InitRegionPoints(int regionId) {
			try {
				ArrayResult<LedRegionPoint> response = await ApiClient.GetInstance().GetLEDRegionPointsAsync(m_devId, regionId);
				if (response.Result != null) {
					LedRegionPoint[] points = response.Result;
					if (points != null) {
						m_regionPointsDict.TryAdd(regionId, points);
					}
				}
			} catch {
				DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
			}
		}

		private void IbtnBack_Click(object sender, EventArgs e) {
			lock (this) {
				if (!m_disposed) {
					Navigation.PopAsync();
					m_disposed = true;
				}
			}
		}

		private async void Delete_Clicked(object sender, EventArgs e) {
			// Users whose Level is above 3 are turned away before any request is sent.
			if (ApiClient.GetInstance().Level > 3) {
				await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
				return;
			}
			ImageButton button = sender as ImageButton;
			if (button != null) {
				LedRegionPoint point = button.BindingContext as LedRegionPoint;
				if (point == null) {
					return;
				}
				Result result;
				try {
					result = await ApiClient.GetInstance().DeleteLEDPointsAsync(m_devId, point.Region, point.Id);
				} catch {
					DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
					return;
				}
				// Status 0 counts as success. Any other status shows the server's message, or
				// fallback text when that message is empty.
				if (result.Status == 0) {
					DependencyService.Get<IMessage>().ShortAlert("删除成功");
					await InitPageData();
				} else {
					string msg = result.Msg;
					if (string.IsNullOrEmpty(msg)) {
						msg = "删除失败";
					}
					DependencyService.Get<IMessage>().ShortAlert(msg);
				}
			}
		}

		private void region_listview_ItemTapped(object sender, ItemTappedEventArgs e) {
			ListView listView = sender as ListView;
			if (listView != null) {
				RegionViewModel viewModel = listView.BindingContext as RegionViewModel;
				if (viewModel != null) {
					ObservableCollection<RegionsGroup> groups = viewModel.RegionRowList;
					LedRegionPoint point = e.Item as LedRegionPoint;
					if (point != null) {
						Navigation.PushAsync(new LEDPointRegionDetailPage(m_devId, point, groups, m_parentReload));
					}
				}
			}
		}

		private void Add_ImageButton_Clicked(object sender, EventArgs e) {
			ImageButton button = sender as ImageButton;
			if (button != null) {
				RegionsGroup group = button.BindingContext as RegionsGroup;
				if (group != null) {
					RegionViewModel viewModel = region_listview.BindingContext as RegionViewModel;
					if (viewModel != null) {
						Navigation.PushAsync(new AddLEDPointRegionPage(m_devId, group, viewModel.RegionRowList, m_parentReload));
					}
				}
			}
		}
	}
}
