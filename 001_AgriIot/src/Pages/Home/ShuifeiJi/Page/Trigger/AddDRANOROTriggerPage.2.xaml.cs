/*
 * A Xamarin.Forms page for setting up a trigger that loads the user's devices from a server into a
 * list view, with a "GROUP" header row inserted first. Opening the page or pressing cancel reloads
 * the devices, and both paths call showConditionStack with false. Two entry handlers build a
 * condition text from the device entry and the A and B entries and write it into the condition
 * label. The save button only shows an alert.
 */
using AgriIot.CommunalClass;
using AgriIot.CommunalClass.Model;
using AgriIot.CommunalClass.Request;
using AgriIot.Interface;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Trigger
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddDRANOROTriggerPage : ContentPage
    {
        #region parameter
        ObservableCollection<DeviceName.DeviceList> device_info;
        /// <summary>
        /// Holds the latest "device*A" text. It is shared with the B handler so each handler can
        /// redraw both halves of the label.
        /// </summary>
        string eAz = string.Empty;
        string eBz = string.Empty;
        ObservableCollection<Conditions> condition_info;
        ObservableCollection<AreaModel> more_point_list;
        public AddDRANOROTriggerPage()
        {
            InitializeComponent();
            lbl_condition.Text = L.conditions + ":";
            Entry_Cancel.Text = L.cancel;
            Entry_Confirm.Text = L.confirms;
            btnSave.Text = L.Save;
            device_info = new ObservableCollection<DeviceName.DeviceList>();
            more_point_list = new ObservableCollection<AreaModel>();
            condition_info = new ObservableCollection<Conditions>();
            // Because the source is an ObservableCollection, later changes to condition_info show
            // up in the list without rebinding.
            condition_listview.ItemsSource = condition_info;
        }
        #endregion

        #region template
        /// <summary>
        /// 设备列表项模板
        /// </summary>
        readonly DataTemplate deviceItemTemplate = new DataTemplate(() =>
        {
            var grid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                BackgroundColor = Color.White
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var nameLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = 14,
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center
            };
            nameLabel.SetBinding(Label.TextProperty, "Name");
            Grid.SetRow(nameLabel, 0);
            Grid.SetColumn(nameLabel, 0);
            grid.Children.Add(nameLabel);

            var codeLabel = new Label
            {
                FontSize = 14,
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start
            };
            // Spans let the name and code bind separately while the brackets stay fixed text.
            var formatted = new FormattedString();
            var nameSpan = new Span();
            nameSpan.SetBinding(Span.TextProperty, "DeviceName");
            formatted.Spans.Add(nameSpan);
            formatted.Spans.Add(new Span { Text = "(" });
            var codeSpan = new Span();
            codeSpan.SetBinding(Span.TextProperty, "DeviceCode");
            formatted.Spans.Add(codeSpan);
            formatted.Spans.Add(new Span { Text = ")" });
            codeLabel.FormattedText = formatted;
            Grid.SetRow(codeLabel, 1);
            Grid.SetColumn(codeLabel, 0);
            Grid.SetColumnSpan(codeLabel, 2);
            grid.Children.Add(codeLabel);

            var typeLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.End,
                FontSize = 14,
                TextColor = Color.Gray,
                VerticalTextAlignment = TextAlignment.Center
            };
            typeLabel.SetBinding(Label.TextProperty, "DeviceType");
            Grid.SetRow(typeLabel, 0);
            Grid.SetColumn(typeLabel, 1);
            grid.Children.Add(typeLabel);

            return new ViewCell { View = grid };
        });
        #endregion

        #region method
        /// <summary>
        /// 获取设备
        /// </summary>
        async void GetDeviceInfo(string creator)
        {
            try
            {
                showConditionStack.Invoke(false);
                MainPage.showLoading.Invoke(true);
                var httpServer = DependencyService.Get<ICommunalInterface>();
                DeviceName devices = await httpServer.DeviceSelectedGet(creator);
                // Rebuilds the list only when the server sends devices. With an empty list, the
                // old items stay unless the caller has cleared them.
                if (devices.list != null && devices.list.Count != 0)
                {
                    device_info.Clear();
                    foreach (var item in devices.list)
                    {
                        device_info.Add(item);
                    }

                    // Placeholder header row, inserted at index 0 so it sits above the real
                    // devices.
                    DeviceName.DeviceList title = new DeviceName.DeviceList
                    {
                        DeviceCode = "none",
                        DeviceName = "GROUP",
                        DeviceType = "lable"
                    };
                    device_info.Insert(0, title);
                    dev_listview.ItemsSource = device_info;
                    // Allows 50 per device plus 50 for the header row. For example, 3 devices plus
                    // the header gives 4 rows, so the height is 200.
                    dev_listview.HeightRequest = (50 * devices.list.Count) + 50;
                }

                // A server list with no devices hides the point and group areas and collapses
                // groupStack to height 0. Otherwise it shows them at height 50.
                if (devices.list.Count == 0)
                {
                    pointStack.IsVisible = false;
                    groupView.IsVisible = false;
                    groupStack.IsVisible = false;
                    groupStack.HeightRequest = 0;
                }
                else
                {
                    pointStack.IsVisible = true;
                    groupView.IsVisible = true;
                    groupStack.IsVisible = true;
                    groupStack.HeightRequest = 50;
                }
            }
            catch (Exception e)
            {
                MainPage.showLoading.Invoke(false);
            }
            finally
            {
                MainPage.showLoading.Invoke(false);
            }
        }
        #endregion

        #region event
        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                MainPage.ToobarTitle.Invoke(L.TriggerSetting);
                MainPage.showSecurityQRCodeButton.Invoke(false);
                MainPage.showSheZhiButton.Invoke(false);
                // This call is not awaited. The showConditionStack call and this finally run once
                // GetDeviceInfo reaches its await, before the devices arrive.
                GetDeviceInfo(ModelManager.UserInfo.UserId);
                showConditionStack.Invoke(false);

            }
            catch (Exception e)
            {
                MainPage.showLoading.Invoke(false);
            }
            finally
            {
                MainPage.showLoading.Invoke(false);
            }

        }
        /// <summary>
        /// 点击取消
        /// </summary>
        void Btn_cancel_Clicked(System.Object sender, System.EventArgs e)
        {
            // Clearing first means the view ends up empty if the reload returns no devices, since
            // GetDeviceInfo only refills the list when it gets a non-empty one.
            device_info.Clear();
            GetDeviceInfo(ModelManager.UserInfo.UserId);
            //更改界面状态
            showConditionStack.Invoke(false);
        }

        /// <summary>
        /// 点击保存
        /// </summary>
        async void SaveCollocation_Clicked(System.Object sender, System.EventArgs e)
        {
            // Shows an alert with the L.webhook text. No trigger data is sent.
            await PromptHelper.ShowAlert(L.webhook);
        }
        void entry_A_Text_Changed(System.Object sender, System.EventArgs e)
        {
            // Joins the device entry and entry A with "*". For example, "5" and "2" give "5*2".
            // With eBz "5*3", the label reads conditions ":5*2 5*3".
            eAz = device_entry_ld1.Text + "*" + entry_a.Text;
            lbl_condition.Text = L.conditions + ":" + eAz + " " + eBz;
        }
        void entry_B_Text_Changed(System.Object sender, System.EventArgs e)
        {
            // Mirrors the A handler. Each half keeps its last value, so editing B does not reset
            // A.
            eBz = device_entry_ld1.Text + "*" + entry_b.Text;
            lbl_condition.Text = L.conditions + ":" + eAz + " " + eBz;
        }
        #endregion
    }
}
