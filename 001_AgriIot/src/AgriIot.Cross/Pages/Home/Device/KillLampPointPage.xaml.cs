using System;
using System.Linq;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Serve;
using AgriIot.Utils;
using System.Threading;
using System.Threading.Tasks;

namespace AgriIot.Pages.Home.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class KillLampPointPage : ContentPage
    {
        private bool m_isOnline;        //是否在线
        private bool m_disposed;
        private int m_deviceId;         //设备ID
        private int m_deviceTypeId;        //设备类型ID
        private string m_deviceName;    //设备名称
        private bool m_switchesNumber = true;   //true表示可操作
        private PointDataModel m_selectModel;

        private readonly ConcurrentDictionary<long, PointDataModel> m_dictionary = new ConcurrentDictionary<long, PointDataModel>();
        private readonly ConcurrentDictionary<long, PointDataModel> m_pointTionary = new ConcurrentDictionary<long, PointDataModel>();
        private readonly ConcurrentDictionary<long, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<long, CancellationTokenSource>();
        private int m_dataLoad = 0;

        /// <summary>
        /// 进入时没有数据，刷新数据
        /// </summary>
        /// <param name="name"></param>
        /// <param name="id"></param>
        /// <param name="typeId"></param>
        /// <param name="isOnline"></param>
        public KillLampPointPage(string name, int id, int typeId, bool isOnline)
        {
            InitializeComponent();

            m_deviceId = id;
            m_deviceName = name;
            lblTitle.Text = name;

            m_deviceTypeId = typeId;
            m_isOnline = isOnline;

            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                AddNotify();
                await PointInitAsync();
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        //开启订阅
        void AddNotify()
        {
            MessagingCenter.Subscribe<LoginPage, MessagePushModelAnalog>(this, "Analog", (sender, model) =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (!m_disposed)
                        {
                            try
                            {
                                if (m_dictionary.TryGetValue(model.PointId, out var point) || m_pointTionary.TryGetValue(model.PointId, out point))
                                {
                                    point.Value = model.Value;
                                    point.UpdateTime = model.Time;
                                    point.Switching1 = false;
                                    if (m_tokenSources.TryGetValue(model.PointId, out var token))
                                    {
                                        token.Cancel();
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                            }
                        }
                    }
                });
            });

            MessagingCenter.Subscribe<LoginPage, MessagePushModelDigital>(this, "Digital", (sender, model) =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (!m_disposed)
                        {
                            try
                            {
                                if (m_dictionary.TryGetValue(model.PointId, out var point) || m_pointTionary.TryGetValue(model.PointId, out point))
                                {
                                    point.Value = model.Value.ToString();
                                    point.UpdateTime = model.Time;
                                    point.Switching1 = false;
                                    if (m_tokenSources.TryGetValue(model.PointId, out var token))
                                    {
                                        token.Cancel();
                                    }
                                }

                            }
                            catch (Exception)
                            {
                                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                            }
                        }
                    }
                });
            });
        }

        //信息点加载
        async Task PointInitAsync()
        {
            if (m_deviceId != 0)
            {
                var ret = await ApiClient.GetInstance().GetDevicePointsAsync(m_deviceId);
                if (ret.Status == 0)
                {
                    if (ret.Result != null)
                    {
                        m_dictionary.Clear();

                        m_pointTionary.Clear();
                        int no = 1;
                        int i = 0;
                        foreach (var point in ret.Result)
                        {
                            var model = new PointDataModel
                            {
                                Id = point.Id,
                                Name = point.Name,
                                SignalType = point.SignalType,
                                DataType = point.DataType,
                                RwMode = point.RwMode,
                                DeviceTypeId = m_deviceTypeId,
                                Value = point.Value,
                                Unit = point.Unit,
                                UpdateTime = point.UpdateTime
                            };
                            model.OrderNo = no++;

                            if (i == 0)
                            {
                                m_dictionary.TryAdd(model.Id, model);
                            }
                            else
                            {
                                m_pointTionary.TryAdd(model.Id, model);
                            }

                            i++;
                        }


                        lvwPoints.ItemsSource = m_dictionary.Values.OrderBy(item => item.OrderNo).ToList();
                        CvwPoints.ItemsSource = m_pointTionary.Values.OrderBy(item => item.OrderNo).ToList();
                    }
                }
            }
        }

        //后退
        void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                if (!m_switchesNumber)
                {
                    DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
                    return;
                }

                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModelAnalog>(this, "Analog");
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModelDigital>(this, "Digital");

                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        //跳转到历史数据页面
        private void Text_Click(object sender, EventArgs e)
        {
            if (sender is Grid grid)
            {
                if (grid.BindingContext is PointDataModel model)
                {
                    Navigation.PushAsync(new HistoricalDataPage(model.Id, model.Name, model.Unit));
                }
            }
        }

        private void CustomEntry_Focused(object sender, FocusEventArgs e)
        {
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();

            if (sender is Views.CustomEntry entry)
            {
                if (entry.BindingContext is PointDataModel model)
                {
                    ShowPopViews(true, model.Value);
                    m_selectModel = model;
                }
            }
        }

        //弹出输入框
        void ShowPopViews(bool bshow, string defvalue)
        {
            if (bshow)
            {
                bgStack.IsVisible = true;
                groupView.IsVisible = true;
                pop_view.IsVisible = true;
                Entry_Number.Placeholder = defvalue;
            }
            else
            {
                bgStack.IsVisible = false;
                groupView.IsVisible = false;
                pop_view.IsVisible = false;
            }
        }

        //参数配置
        void IbtnMore_Click(object sender, EventArgs e)
        {
            Navigation.PushAsync(new BasicInfoPage(m_deviceId));
        }

        //确定、取消
        async void Button_Clicked(object sender, EventArgs e)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            if (sender == Entry_Confirm)
            {
                try
                {
                    var input = Entry_Number.Text;

                    if (string.IsNullOrEmpty(input))
                    {
                        ShowPopViews(false, "");
                        DependencyService.Get<IMessage>().ShortAlert("请输入值");
                        return;
                    }

                    if (BitUtils.IsVoildInt(input))
                    {
                        var ret = await ApiClient.GetInstance().SetPointValueAsync(m_selectModel.Id, input);
                        if (ret.Status == 0)
                        {
                            DependencyService.Get<IMessage>().ShortAlert("修改成功");
                            m_selectModel.Value = input;
                        }
                        else
                        {
                            DependencyService.Get<IMessage>().ShortAlert("修改失败");
                        }
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ShortAlert("请输入有效数字");
                    }
                }
                catch (Exception)
                {
                    DependencyService.Get<IMessage>().ShortAlert("修改失败");
                }
            }
            ShowPopViews(false, "");

            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }

        void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowPopViews(false, "");
        }

        protected override bool OnBackButtonPressed()
        {
            lock (this)
            {
                if (!m_switchesNumber)
                {
                    DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
                    return true;
                }

                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModelAnalog>(this, "Analog");
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModelDigital>(this, "Digital");
                    m_disposed = true;
                }
                else
                {
                    return true;
                }
            }
            return base.OnBackButtonPressed();
        }

        private void LvwPoints_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var model = e.SelectedItem as PointDataModel;
            if (model != null)
            {
                Navigation.PushAsync(new HistoricalDataPage(model.Id, model.Name, model.Unit));
            }
            lvwPoints.SelectedItem = null;
        }

        private async void Switch_Tapped(object sender, EventArgs e)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            if (m_switchesNumber)
            {
                if (sender is StackLayout layout)
                {
                    if (layout.BindingContext is PointDataModel point)
                    {
                        if (m_isOnline)
                        {
                            if (point.Switching1)
                            {
                                DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                                return;
                            }

                            var ret = await ApiClient.GetInstance().SetPointValueAsync(point.Id, point.BooleanValue ? "0" : "1");
                            if (ret.Status == 0)
                            {
                                point.Switching1 = true;
                                m_switchesNumber = false;

                                var cts = new CancellationTokenSource(25000);
                                m_tokenSources.TryAdd(point.Id, cts);

                                cts.Token.Register(() =>
                                {
                                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                    {
                                        m_tokenSources.TryRemove(point.Id, out var _);

                                        point.Switching1 = false;
                                        m_switchesNumber = true;
                                    });
                                });
                            }
                            else
                            {
                                DependencyService.Get<IMessage>().ShortAlert(ret.Msg);
                            }
                        }
                        else
                        {
                            await DisplayAlert(string.Empty, "设备离线，禁止操作", "确定");
                        }
                    }
                }
            }
        }
    }

#if false // 与 TelnelorGongshuiModel.cs 中的 KillLampDataTemplateSelector 重名，编译那一份
    public class KillLampDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate BoolTemplate
        {
            get; set;
        }

        public DataTemplate NormalTemplate
        {
            get; set;
        }

        public DataTemplate TimeSpanTemplate
        {
            get; set;
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var p = item as PointDataModel;
            if (p == null)
                return NormalTemplate;

            switch (p.DataType)
            {
                case (int)DataTypes.Bool:
                    return BoolTemplate;
                default:
                    return TimeSpanTemplate;
            }
        }
    }
#endif
}
