/*
 * Lets the user rate an alarm with stars and a written evaluation, then sends both to the server.
 * The constructor stores the alarm and the parent page, and OnAppearing binds them to the view.
 * Clicking a star lights it and every star with a lower Id. Saving rebuilds the score from which
 * stars are lit, calls the API, and on success flags the parent to reload and goes back.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Common;
using AgriIot.DataLogic;
using AgriIot.Serve;
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace AgriIot.Pages.Alarm
{
    /// <summary>
    /// 告警评分界面类
    /// </summary>
    public partial class AlarmGradePage : ContentPage
    {
        /// <summary>
        /// 报警模型
        /// </summary>
        private readonly AlarmDataModel m_alarmModel;
        /// <summary>
        /// 父页面上数据刷新
        /// </summary>
        private IDataUpdatable m_parentReload;
        /// <summary>
        /// 星星集合
        /// </summary>
        private ObservableCollection<WeekDayModel> m_collectionStar = ComConstants.Alarm_CollectionStars;

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="model">报警模型</param>
        /// <param name="dataUpdatable">父页面上数据刷新</param>
        public AlarmGradePage(AlarmDataModel model, IDataUpdatable dataUpdatable)
        {
            InitializeComponent();
            m_alarmModel = model;
            m_parentReload = dataUpdatable;

            // Subscribed once here rather than in OnAppearing, so the handler is not attached
            // again each time the page reappears.
            edtValue.TextChanged += EdtValue_TextChanged;
        }

        /// <summary>
        /// 显示前处理
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The alarm model and the star collection are bound on every appearance, so the view
            // always shows this page's alarm and the current star images.
            BindingContext = m_alarmModel;
            colle_images.ItemsSource = m_collectionStar;
        }

        /// <summary>
        /// 返回上一界面
        /// </summary>
        void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        /// <summary>
        /// 值变化处理函数
        /// </summary>
        private void EdtValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only the first edit after the button is disabled changes it; later keystrokes leave
            // it as it is.
            if (!btnSave.IsEnabled)
            {
                btnSave.BackgroundColor = Color.FromHex("#FFFFFF");
                btnSave.IsEnabled = true;
            }
        }

        /// <summary>
        /// 星星点击事件处理函数
        /// </summary>
        /// <param name="sender">事件发出者</param>
        /// <param name="e">事件数据</param>
        void Star_Clicked(object sender, EventArgs e)
        {
            // Any sender that is not an ImageButton bound to a WeekDayModel is ignored, and the
            // rating stays unchanged.
            if (sender is ImageButton _ibtn)
            {
                if (_ibtn.BindingContext is WeekDayModel _selModel)
                {
                    ChangeStar(_selModel);
                }
            }
        }

        /// <summary>
        /// 改变评分
        /// </summary>
        /// <param name="selModel">关联被选中数据</param>
        private void ChangeStar(WeekDayModel selModel)
        {
            // The rating is stored only in each item's Source. For Ids 1 to 5 and a click on 3,
            // stars 1 to 3 get SourceOn and stars 4 and 5 get SourceNormal.
            foreach (var _item in m_collectionStar)
            {
                if (_item.Id <= selModel.Id)
                {
                    _item.Source = _item.SourceOn;
                }
                else
                {
                    _item.Source = _item.SourceNormal;
                }
            }
        }

        /// <summary>
        /// 确定按钮事件处理函数
        /// </summary>
        /// <param name="sender">事件发出者</param>
        /// <param name="e">事件数据</param>
        async void BtnSave_Click(object sender, EventArgs e)
        {
            string _content = edtValue.Text.Trim();
            if (string.IsNullOrEmpty(_content))
            {
                DependencyService.Get<IMessage>().ShortAlert("请输入报警评价信息");
                return;
            }

            //计算评分
            int _input = 0;
            // The score is the Id of the last lit star in collection order. With stars 1 to 3 lit,
            // the score is 3; with no star lit, it stays 0.
            foreach (var _item in m_collectionStar)
            {
                if (_item.Source == _item.SourceOn)
                {
                    _input = _item.Id;
                }
            }

            var _gradePara = new IotGradeInput
            {
                Score = _input,
                Content = _content
            };

            try
            {
                var _result = await ApiClient.GetInstance().PutGradeAlarmAsync(m_alarmModel.Id, _gradePara);
                // A Status of 0 means success. Any other value shows the server's Msg and keeps
                // the page open.
                if (_result.Status == 0)
                {
                    //父界面变更,刷新数据
                    m_parentReload.IsDataReUpdate = true;
                    //界面返回
                    await Navigation.PopAsync();
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(_result.Msg);
                }

            }
            catch (Exception)
            {
                // Every exception from the call or the navigation shows this same network message.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }

        }
    }
}
