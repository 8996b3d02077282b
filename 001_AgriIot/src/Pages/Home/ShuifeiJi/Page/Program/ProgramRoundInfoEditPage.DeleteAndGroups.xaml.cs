/*
 * Code-behind handlers for the round-program edit page that remove trigger points, delete the
 * program, open group pages and load the program's groups. Each editing handler first refuses
 * users whose ApiClient level is above 3. The m_roundGroupModels collection is filled by
 * RequestRoudingGroups and passed by reference to the add and edit group pages, along with
 * m_parentReload, so those pages work on the same list and reload flag.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Serve;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Program
{
    public partial class ProgramRoundInfoEditPage : ContentPage
    {
        private async void RemovePoin_Tapped(object sender, global::System.EventArgs e)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            // The tapped button's grandparent is expected to be the row's ViewCell, whose
            // BindingContext is the point to remove; if it is not a ViewCell, nothing happens.
            var stackLayout = (sender as ImageButton).Parent.Parent;
            if (stackLayout is ViewCell viewCell)
            {
                if (viewCell.BindingContext is ProgramTriggerPoint point && m_finalSelectTriggerPoints.Contains(point))
                {
                    m_finalSelectTriggerPoints.Remove(point);
                    // Clearing ItemsSource before assigning the same list again forces the
                    // ListView to rebind, because assigning an identical reference raises no
                    // change.
                    lvwPoint.ItemsSource = null;
                    lvwPoint.ItemsSource = m_finalSelectTriggerPoints;
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert("移除测点错误");
                }
            }
        }

        private async void Delete_Program_Tapped(object sender, global::System.EventArgs e)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            try
            {
                if (await DisplayAlert(string.Empty, "是否要删除程序?", "是", "否"))
                {
                    Result result = await ApiClient.GetInstance().DeleteWaterFertilizerRoundingProgramAsync(m_deviceId, m_currentProgram.Id);
                    // Status 0 means success; any other status still pops the page and shows the
                    // server's Msg.
                    if (result.Status == 0)
                    {
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            // Setting IsDataReUpdate tells the parent page to refresh its data
                            // after the pop.
                            m_parentReload.IsDataReUpdate = true;
                            Navigation.PopAsync();
                            DependencyService.Get<IMessage>().ShortAlert("删除成功");
                        });
                        return;
                    }

                    await Navigation.PopAsync();
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void AddOperation_Click(object sender, global::System.EventArgs e)
        {
            Navigation.PushAsync(new AddProgramGroupPage(m_deviceId, m_currentProgram, m_roundGroupModels, m_parentReload));
        }

        private void LvwOperation_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is DRANORORoundingGroupModel operation)
            {
                Navigation.PushAsync(new ProgramGroupsInfoEditPage(m_deviceId, m_currentProgram, operation, m_roundGroupModels, m_parentReload));
            }

            // Clearing the selection lets the same row be picked again; the resulting null
            // selection re-raises this handler but fails the type check, so nothing is pushed.
            lvwDevices.SelectedItem = null;
        }
        
        private async Task RequestRoudingGroups()
        {
            try
            {
                // The list is emptied before the request, so a non-zero status or an exception
                // leaves it empty.
                m_roundGroupModels.Clear();
                var result = await ApiClient.GetInstance().GetDRANORORoundProgramGroupsAsync(m_deviceId, m_currentProgram.Id);
                if (result.Status == 0 && result.Result != null)
                {
                    foreach (var res in result.Result)
                    {
                        m_roundGroupModels.Add(new DRANORORoundingGroupModel
                        {
                            Id = res.Id,
                            Name = res.Name,
                            OpenSpan = res.OpenSpan,
                            ValvePoints = res.ValvePoints
                        });
                    }

                    lvwDevices.ItemsSource = null;
                    lvwDevices.ItemsSource = m_roundGroupModels;
                }
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
    }
}
