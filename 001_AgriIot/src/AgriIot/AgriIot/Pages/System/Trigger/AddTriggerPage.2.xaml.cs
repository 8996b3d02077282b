/*
 * Builds a form page that creates a trigger and posts it to the server. The constructor fills a
 * condition picker from a fixed list whose first entry starts checked, and wires the tap,
 * selection and save handlers. The contact-point checkbox swaps the binding context for a contact
 * list and shows its grid. On save, the name and operator are validated, then condition, action
 * and alert models are built from the controls into one request. The action fields depend on
 * whether the contact grid is showing, and a successful post shows a toast and refreshes the
 * device list.
 */
using AgriIot.Common;
using AgriIot.Model;
using AgriIot.ViewModels;
using AgriIot.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static AgriIot.Model.CommonModel;

namespace AgriIot.Pages.System.Trigger
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddTriggerPage : ContentPage
    {
        public AddTriggerPage()
        {
            InitializeComponent();
            // This view model is replaced when the contact-point box is checked and cleared after
            // a successful save.
            BindingContext = new AddTriggerViewModel(Navigation);

            //触发器条件集合
            List<BindingDataModel> condition = new List<BindingDataModel>
            {
                new BindingDataModel { Name="阈值", Value=0, Status=true },
                new BindingDataModel { Name="固件版本升级", Value=1 },
                new BindingDataModel { Name="与云端历史数据和实时数据比较", Value=2 },
                new BindingDataModel { Name="与时间比较", Value=3 },
                new BindingDataModel { Name="云端数据阈值", Value=4 },
                new BindingDataModel { Name="命令下发失败", Value=5 }
            };
            condition_listview.ItemsSource = condition;
            lbl_condition.GestureRecognizers.Add(new ModifiedTapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    // Tapping the label rebinds the same list instance, so checked states from
                    // earlier picks are kept when the popup reopens.
                    condition_listview.ItemsSource = condition;
                    pop_condition.IsVisible = true;
                }),
            });

            // Checked state lives in each item's Status flag, and save reads the first checked
            // item's Name as the condition.
            condition_listview.ItemSelected += (object sender, SelectedItemChangedEventArgs e) =>
                Common.Conditions.CheckedList(condition_listview.ItemsSource as List<BindingDataModel>, e.SelectedItem as BindingDataModel, stack_condition);

            btnSave.Clicked += BtnSave_Clicked;

            // The contact grid starts hidden, so a save without checking the point box takes the
            // picture and message/email branch.
            grid_aboutpoint.IsVisible = false;
        }

        /// <summary>
        /// 保存触发器
        /// </summary>
        private void BtnSave_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(lbl_entryName.Text))
            {
                Application.Current.MainPage.DisplayToastAsync("名称不能为空");
                return;
            }

            var logic = new TriggerLogicModel
            {
                LogicIds = new List<Guid>(),
                LogicNames = new List<string>(),
                RangeVlaues = new List<double>()
            };
            logic.LogicNames.Add(condition_listview.ItemsSource.Cast<BindingDataModel>().Where(x => x.Status).FirstOrDefault().Name);

            var actions = new TriggerActionsModel
            {
                MobilePhones = new List<string>(),
                RangUrls = new List<string>(),
                IsSendMessage = false,
                IsSendEmail = false
            };
            // With the grid hidden, the action is the uploaded picture path plus the two
            // notification checkboxes.
            if (!grid_aboutpoint.IsVisible)
            {
                actions.RangUrls.Add(UploadPictrueFileUtil.FilePath);
                actions.IsSendMessage = check_mesg.IsChecked;
                actions.IsSendEmail = check_email.IsChecked;
            }
            else
            {
                // This single Remark is overwritten at the later visibility check, which puts
                // every checked contact's Name into MobilePhones.
                actions.MobilePhones.Add(lvw_liaison.ItemsSource.Cast<BindingDataModel>().Where(x => x.Status).FirstOrDefault()?.Remark);
            }

            var alerts = new TriggerAlertsModel
            {
                AlertContent = lbl_alert_content.Text,
                ProductAreaId = Guid.Parse("8edbf443-86d1-4d5e-8875-62732fd80818"),
                AlertLevelType = Guid.Parse("914D35AA-68C0-456E-8625-6541D13B7F04")
            };

            var operators = new List<string> { ">", "<", ">=", "<=", "==", "!==", "空", "不为空" };//条件操作符
            // The first character of entry_a is taken as a letter index from 'a', so "c" gives 99
            // - 97 = 2 and selects ">=".
            int opIndex = string.IsNullOrEmpty(entry_a.Text) ? -1 : entry_a.Text[0] - 97;
            // An empty entry gives -1 and a letter past 'h' gives 8 or more, so both are rejected
            // before indexing operators.
            if (opIndex < 0 || opIndex >= operators.Count)
            {
                Application.Current.MainPage.DisplayToastAsync("条件操作符无效");
                return;
            }
            var model = new TriggerRequestModel
            {
                TriggerName = lbl_entryName.Text,
                IsEnable = true,
                TriggerLogic =
                    new List<string> {operators[opIndex] + " " 
                    + (string.IsNullOrEmpty(entry_b.Text) ? entry_a.Text : entry_b.Text) },
                TriggerLogicModel = logic,
                TriggerActions = new List<string> { },
                TriggerActionsModel = actions,
                TriggerAlerts = new List<string> { },
                TriggerAlertsModel = alerts
            };

            if (grid_aboutpoint.IsVisible)
            {
                // This replaces the list set earlier, and the loop adds one picture path per
                // checked contact so both lists line up by index.
                actions.MobilePhones = lvw_liaison.ItemsSource.Cast<BindingDataModel>().Where(x => x.Status).Select(x => x.Name).ToList();
                actions.RangUrls = new List<string>();
                foreach (var item in lvw_liaison.ItemsSource.Cast<BindingDataModel>().Where(x => x.Status))
                {
                    actions.RangUrls.Add(UploadPictrueFileUtil.FilePath);
                }
            }

            HttpClientUtil.PostClient("Trigger/SaveTriggerInfo", model, async response =>
            {
                if (response.Status == ResolveStatus.Success)
                {
                    await Application.Current.MainPage.DisplayToastAsync("新增成功");

                    await DeviceInfoModel.GetDeviceInfoList();
                    // The binding context is dropped only after the device list reload finishes,
                    // and a failed post instead shows the server's result text.
                    BindingContext = null;
                }
                else
                    await Application.Current.MainPage.DisplayToastAsync(response.Result.ToString());
            });
        }

        private void Point_CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (e.Value == true)
            {
                grid_aboutpoint.IsVisible = true;
                BindingContext = new LiaisonPointViewModel();

                // Each check adds another handler, and a null selection is ignored because
                // clearing a selection raises this event too.
                lvw_liaison.ItemSelected += (sndr, arg) =>
                {
                    if (arg.SelectedItem == null) return;

                    Common.Conditions.ChildCheckedList((List<BindingDataModel>)lvw_liaison.ItemsSource, arg.SelectedItem as BindingDataModel);
                };
            }
            else
                grid_aboutpoint.IsVisible = false;
        }
    }
}
