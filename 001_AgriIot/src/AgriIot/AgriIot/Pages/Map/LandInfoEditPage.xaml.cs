/*
 * Lets the user edit an existing land plot's details and its linked measurement points, or delete
 * the plot, through a remote API. The page works on a copy of the plot's point list
 * (m_finalSelectPoints). Points are removed one at a time. New ones are picked in a popup from
 * m_controlPoint and staged in m_selectPoints until the user confirms. Save validates every field
 * in order, then sends the whole plot with the final point list. A successful save or delete sets
 * IsDataReUpdate on the parent so it reloads, and pops back.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Common;
using AgriIot.Serve;

namespace AgriIot.Pages.Map
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LandInfoEditPage : ContentPage
    {
        /// <summary>
        /// Plot identifier passed to the update and delete calls; it is not read from
        /// m_currentLand.
        /// </summary>
        private string m_landId = null;
        private IotLandDetail m_currentLand = null;
        /// <summary>
        /// Filled by RequestLandNoAlotPointsData and shown as the choices in the add-point popup;
        /// it stays empty if that request fails.
        /// </summary>
        private List<PointIdentity> m_controlPoint = new List<PointIdentity>();   //控制器下所有的测点
        private List<PointIdentity> m_selectPoints = new List<PointIdentity>();   //选中的点
        /// <summary>
        /// Working copy that Save sends as Points; removals and confirmed additions change only
        /// this list, not m_currentLand.Points.
        /// </summary>
        private List<PointIdentity> m_finalSelectPoints = new List<PointIdentity>();//最后需要的点
		/// <summary>
		/// Set only after a successful save or delete, so the parent page can reload when it
		/// becomes visible again.
		/// </summary>
		private IDataUpdatable m_parentReload = null;

        public LandInfoEditPage(string id,IotLandDetail land, IDataUpdatable dataUpdatable)
        {
            InitializeComponent();
            m_landId = id;
            m_currentLand = land;
            m_parentReload = dataUpdatable;
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // The entries take their initial values from the plot through bindings; Save later
            // reads their Text directly.
            BindingContext = m_currentLand;

            // ToList makes a new list, so edits to it leave m_currentLand.Points untouched.
            // OnAppearing runs each time the page becomes visible, so the working list is rebuilt
            // from the plot's points every time.
            m_finalSelectPoints = m_currentLand.Points.ToList();

            await RequestLandNoAlotPointsData();
        }

        private async void IbtnBack_Click(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        public async Task RequestLandNoAlotPointsData()
        {
            try
            {
                // A non-zero Status shows the server's message, and any exception shows a generic
                // network message; in both cases m_controlPoint keeps its previous contents.
                var result = await ApiClient.GetInstance().GetLandPointIdentitiesAsync();
                if (result.Status == 0)
                {
                    if(result.Result!=null)
                    {
                        var data = result.Result;
                        if(data!=null)
                        {
                            m_controlPoint = data.ToList();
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
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        async void RemovePoin_Tapped(object sender, EventArgs e)
        {
            // Users whose Level is above 3 are refused; levels 3 and below may edit the points.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            // Relies on the XAML layout: the ImageButton sits inside a container whose parent is
            // the ViewCell, and the cell's BindingContext is the row's point.
            ViewCell view = (ViewCell)((sender as ImageButton).Parent.Parent);
            if (view != null)
            {
                var point = view.BindingContext as PointIdentity;
                if(await DisplayAlert(string.Empty, "是否要删除测点?", "是", "否"))
                {
                    if (m_finalSelectPoints.Contains(point))
                    {
                        m_finalSelectPoints.Remove(point);
                        // Setting ItemsSource to null first makes the ListView rebuild its rows. A
                        // plain List raises no change events, so assigning the same instance again
                        // would not refresh the list.
                        lvwPoint.ItemsSource = null;
                        lvwPoint.ItemsSource = m_finalSelectPoints;
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ShortAlert("移除测点错误");
                    }
                }
            }
        }

        private async void BtnSave_Click(object sender, EventArgs e)
        {
            // Checks run in screen order, and the first failure shows its message and returns, so
            // only one error appears per tap.
            var name = entry_name.Text;
            if (string.IsNullOrEmpty(name))
            {
                DependencyService.Get<IMessage>().ShortAlert("地块名称输入有误，请重新输入");
                return;
            }

            var crop = entry_crop.Text;
            if (string.IsNullOrEmpty(crop))
            {
                DependencyService.Get<IMessage>().ShortAlert("作物输入有误，请重新输入");
                return;
            }

            var typeStr = entry_type.Text;
            if (string.IsNullOrEmpty(typeStr))
            {
                DependencyService.Get<IMessage>().ShortAlert("土壤类型输入有误，请重新输入");
                return;
            }

            var waterType = entry_water.Text;
            if (string.IsNullOrEmpty(waterType))
            {
                DependencyService.Get<IMessage>().ShortAlert("灌溉类型输入有误，请重新输入");
                return;
            }

            var areaStr = entry_area.Text;
            float area;
            // TryParse fails on empty or non-numeric text, for example "abc" or "", and follows
            // the current culture's decimal separator.
            if (!float.TryParse(areaStr, out area))
            {
                DependencyService.Get<IMessage>().ShortAlert("地块面积输入有误，请重新输入");
                return;
            }

            var lDampStr = entry_dowmdamp.Text;
            float lDamp;
            if (!float.TryParse(lDampStr, out lDamp))
            {
                DependencyService.Get<IMessage>().ShortAlert("凋萎系数输入有误，请重新输入");
                return;
            }

            var hDampStr = entry_updamp.Text;
            float hDamp;
            if (!float.TryParse(hDampStr, out hDamp))
            {
                DependencyService.Get<IMessage>().ShortAlert("田间持水量输入有误，请重新输入");
                return;
            }

            // Equal values are allowed. For example, low 12 and high 30 pass, while low 35 and
            // high 30 are rejected.
            if (lDamp > hDamp)
            {
                DependencyService.Get<IMessage>().ShortAlert("凋萎系数值不大于田间持水量，请重新输入");
                return;
            }

            if (m_finalSelectPoints.Count == 0)
            {
                DependencyService.Get<IMessage>().ShortAlert("请添加地块关联测点");
                return;
            }

            // OrderNo, Region and GroupPath are not editable here and are copied unchanged from
            // the loaded plot.
            IotLandInput input = new IotLandInput()
            {
                Name = name,
                Crop = crop,
                SoilType = typeStr,
                Area = area,
                WaterType = waterType,
                LowHumi = lDamp,
                HighHumi = hDamp,
                OrderNo = m_currentLand.OrderNo,
                Region = m_currentLand.Region,
                GroupPath = m_currentLand.GroupPath,
                Points = m_finalSelectPoints.ToArray()
            };

            await RequestModifyLand(input);
        }

        private async Task RequestModifyLand(IotLandInput input)
        {
            try
            {
                // The catch below also covers exceptions thrown by PopAsync after a successful
                // update, which would show the network message.
                var result = await ApiClient.GetInstance().PutLandInputInfoAsync(m_landId, input);
                if (result.Status == 0)
                {
                    if (m_parentReload != null)
                        m_parentReload.IsDataReUpdate = true;
                    // The flag is set before popping so the parent sees it when it reappears.
                    await Navigation.PopAsync();
                    DependencyService.Get<IMessage>().ShortAlert("地块修改成功");
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private async void Delete_Land_Tapped(object sender, EventArgs e)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            try
            {
                if (await DisplayAlert(string.Empty, "是否要删除地块?", "是", "否"))
                {
                    var result=await ApiClient.GetInstance().DeleteLandInfoAsync(m_landId);
                    if(result.Status==0)
                    {
                        // On success, the flag, navigation and toast run on the main thread.
                        // PopAsync is not awaited there, so the toast can show while the page is
                        // still closing.
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(()=> {
                            m_parentReload.IsDataReUpdate=true;
                            Navigation.PopAsync();
                            DependencyService.Get<IMessage>().ShortAlert("删除成功");
                        });
                    }
                    else
                    {
                        // A refused delete also leaves the page, and the server's message is shown
                        // afterwards.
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

        void State_Focused(object sender, FocusEventArgs e)
        {
            // The keyboard is hidden so that focusing this entry opens the choice list instead of
            // allowing typing.
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            ShowConditionPopView(true);

            condition_listview.ItemsSource = ComConstants.DRANORO_Land_StatusList;
        }

        void AddPoint_Click(object sender, EventArgs e)
        {
            ShowPointDataView(true);
            more_point_listview.ItemsSource = null;
            // Rebinding resets the list so every checkbox starts unchecked, matching the empty
            // m_selectPoints.
            more_point_listview.ItemsSource = m_controlPoint;
        }

        void SlBackground_Tapped(object sender, EventArgs e)
        {
            // Tapping the dimmed background closes every popup and discards any points checked but
            // not confirmed.
            m_selectPoints.Clear();
            bgStack.IsVisible = false;
            groupView.IsVisible = false;
            conditionStack.IsVisible = false;
            point_stack.IsVisible = false;
        }

        void ConditionListview_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ShowConditionPopView(false);
            // The popup closes before the selection is read.
            var item = e.SelectedItem as DataLogic.ConditionName;
        }

        void Point_CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            var cb = sender as CheckBox;
            // A checkbox whose BindingContext is not a PointIdentity is ignored. Unchecking
            // removes only the first matching entry from the staged list.
            PointIdentity identity= cb.BindingContext as PointIdentity;
            if (identity != null)
            {
                if (cb.IsChecked)
                    m_selectPoints.Add(identity);
                else
                    m_selectPoints.Remove(identity);
            } 
        }

        void Entry_Confirm_Clicked(object sender, EventArgs e)
        {
            if (m_selectPoints.Count > 0)
            {
                // Staged points are appended to the working list and shown; an empty selection
                // just closes the popup.
                m_finalSelectPoints.AddRange(m_selectPoints);
                lvwPoint.ItemsSource = null;
                lvwPoint.ItemsSource = m_finalSelectPoints;
            }
            m_selectPoints.Clear();
            ShowPointDataView(false);
        }

        void Entry_Cancel_Clicked(object sender, EventArgs e)
        {
            // Cancel discards the staged selection, leaving the working list as it was.
            m_selectPoints.Clear();
            ShowPointDataView(false);
        }

        //显示条件列表
        private void ShowConditionPopView(bool show)
        {
            // bgStack and groupView are shared by both popups, and point_stack is always hidden
            // here, so the condition list never shows together with the point picker.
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
            point_stack.IsVisible = false;
        }
        //显示测点功能检索菜单
        private void ShowPointDataView(bool show)
        {
            // stack_btn is made visible when the picker opens but is not hidden when it closes;
            // conditionStack is always hidden here.
            if (show)
            {
                bgStack.IsVisible = true;
                groupView.IsVisible = true;
                stack_btn.IsVisible = true;
                point_stack.IsVisible = true;
            }
            else
            {
                bgStack.IsVisible = false;
               point_stack.IsVisible = false;
                groupView.IsVisible = false;
            }
            conditionStack.IsVisible = false;
        }
    }
}
