/*
 * Handles the start/stop command for the current program, opens the add-group and group-detail
 * pages, and loads the program's rounding groups into the list. The command path shares a busy
 * flag, the visibility of indicator_command and a map of cancellation sources keyed by program id.
 * Together these block a second command while one is pending. The group pages receive
 * m_roundGroupModels and m_parentReload, so they work on the same collection this page fills.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using AgriIot.Api.Models;
using AgriIot.Api;
using AgriIot.Serve;
using AgriIot.DataLogic;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Program
{
    public partial class ProgramRoundInfoPage : ContentPage
    {
        // 修改程序
        private async void Modify_Program_Tapped(object sender, EventArgs e)
        {
            // Users whose level is above 3 are refused before any check or request.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            try
            {
                // A visible spinner means an earlier command is still waiting out its timeout, so
                // the spinner also acts as a lock.
                if (indicator_command.IsVisible)
                {
                    DependencyService.Get<IMessage>().ShortAlert("程序命令正在执行");
                    return;
                }

                // Status 3 (stopped) becomes command 2 and status 4 (running) becomes command 3;
                // any other status leaves 0 and the tap does nothing.
                int status = 0;
                if (m_currentProgram.Status == 3)
                {
                    // 停止状态，需要启动
                    status = 2;
                }
                else if (m_currentProgram.Status == 4)
                {
                    // 运行状态，需要停止
                    status = 3;
                }
                if (status == 0) { return; }

                if (m_isProgramTappingData)
                {
                    DependencyService.Get<IMessage>().ShortAlert("正在进行程序操作，请稍后点击");
                    return;
                }

                DRANOROProgramCommandInput param = new DRANOROProgramCommandInput
                {
                    Id = m_currentProgram.Id,
                    ProgramType = 1,
                    Command = status
                };

                m_isProgramTappingData = true;
                indicator_command.IsVisible = true;
                indicator_command.IsRunning = true;

                // The source cancels itself after 120000 ms, which is 120 s. TryAdd does nothing
                // if this program id already has an entry, so the older source is kept.
                CancellationTokenSource tokenSource = new CancellationTokenSource(120000); // 120秒
                m_tokenSources.TryAdd(m_currentProgram.Id, tokenSource);

                Result json = await ApiClient.GetInstance().PutDRANORORoundProgramCommandAsync(m_deviceId, param);
                if (json.Status == 0)
                {
                    // On success the spinner is not hidden yet; it stays up until the token is
                    // cancelled, at the latest after 120 s.
                    tokenSource.Token.Register(() =>
                    {
                        // The callback can run off the UI thread, so the work is marshalled to the
                        // main thread. It is skipped once the page is disposed.
                        if (!m_disposed)
                        {
                            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                            {
                                indicator_command.IsVisible = false;
                                indicator_command.IsRunning = false;

                                // Removing the entry lets the next command for this id register
                                // its own source.
                                m_tokenSources.TryRemove(m_currentProgram.Id, out _);
                            });
                        }
                    });
                }
                else
                {
                    indicator_command.IsVisible = false;
                    indicator_command.IsRunning = false;

                    DependencyService.Get<IMessage>().ShortAlert(json.Msg);
                }
                // The flag clears right after the reply, while the spinner alone keeps blocking
                // repeats.
                m_isProgramTappingData = false;
            }
            catch
            {
                // Any exception resets both the flag and the spinner, so the user can retry at
                // once.
                m_isProgramTappingData = false;

                indicator_command.IsVisible = false;
                indicator_command.IsRunning = false;

                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        
        // 添加分组
        private void AddOperation_Click(object sender, EventArgs e)
        {
            this.Navigation.PushAsync(new AddProgramGroupPage(m_deviceId, m_currentProgram, m_roundGroupModels, m_parentReload));
        }

        // 轮灌程序详情信息
        private void LvwOperation_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            DRANORORoundingGroupModel item = e.SelectedItem as DRANORORoundingGroupModel;
            if (item != null)
            {
                this.Navigation.PushAsync(new ProgramGroupsInfoPage(m_deviceId, m_currentProgram, item, m_roundGroupModels, m_parentReload));
            }
            // Clearing the selection lets a tap on the same row fire again; the null selection
            // this raises is ignored by the check above.
            lvwDevices.SelectedItem = null;
        }

        // 轮灌分组
        private async global::System.Threading.Tasks.Task RequestRoudingGroups()
        {
            try
            {
                // The list is cleared before the request, so a failed or empty reply leaves it
                // empty.
                m_roundGroupModels.Clear();

                ArrayResult<DRANORORoundingGroup> json = await ApiClient.GetInstance().GetDRANORORoundProgramGroupsAsync(m_deviceId, m_currentProgram.Id);
                if (json.Status == 0 && json.Result != null)
                {
                    foreach (DRANORORoundingGroup item in json.Result)
                    {
                        this.m_roundGroupModels.Add(new DRANORORoundingGroupModel
                        {
                            Id = item.Id,
                            Name = item.Name,
                            OpenSpan = item.OpenSpan,
                            ValvePoints = item.ValvePoints
                        });
                    }

                    // Setting ItemsSource to null first forces the ListView to rebind, because the
                    // same collection instance is assigned again.
                    lvwDevices.ItemsSource = null;
                    lvwDevices.ItemsSource = this.m_roundGroupModels;
                }
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
    }
}
