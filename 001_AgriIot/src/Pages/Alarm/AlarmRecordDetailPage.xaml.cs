/*
 * Shows the details of one alarm record, fetched by id when the page first appears. The
 * constructor keeps the summary model, OnAppearing runs RequestAlarmRecordAsync once, and the
 * request copies the API result into a RecordExDataModel that becomes the BindingContext. It then
 * shows or hides the acknowledge, handle and score sections by record status and lights the rating
 * stars up to the grade score. API errors and exceptions both end in a short alert instead of
 * content.
 */
using AgriIot.Api;
using AgriIot.Common;
using AgriIot.DataLogic;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Alarm
{
    /// <summary>
    /// 报警记录详情
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlarmRecordDetailPage : ContentPage
    {
        /// <summary>
        /// Load flag, 0 until the first request finishes, then 1. It is read and written with
        /// VolatileRead/VolatileWrite.
        /// </summary>
        int m_dataLoad = 0;
        /// <summary>
        /// Summary passed in by the caller; only its Id is used, as the key for the detail request.
        /// </summary>
        private AlarmDataModel m_currentAlarm;

        public AlarmRecordDetailPage(AlarmDataModel model)
        {
            InitializeComponent();
            this.m_currentAlarm = model;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Returning to this page, for example after popping a page pushed on top of it, calls
            // OnAppearing again, so the flag keeps the record from being fetched a second time.
            if (global::System.Threading.Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                await RequestAlarmRecordAsync();
                // Set after the await. Failures are caught inside the request, so the flag becomes
                // 1 even when nothing was loaded.
                global::System.Threading.Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        //返回
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        /// <summary>
        /// 获取报警记录
        /// </summary>
        /// <returns></returns>
        private async Task RequestAlarmRecordAsync()
        {
            try
            {
                // Msg is read before the switch because it is the alert text for any status other
                // than Ok.
                var apiModel = await ApiClient.GetInstance().GetAlarmRecordByIdAsync(m_currentAlarm.Id);
                var msg = apiModel.Msg;
                switch (apiModel.Status)
                {
                    case ApiCode.Ok:
                        {
                            var iRecord = apiModel.Result;
                            // A successful response with a null Result leaves the page unbound and
                            // shows no alert.
                            if (iRecord != null)
                            {
                                // GradeTime is the only field reformatted, for example to
                                // "2023-05-01 14:30:00". An empty value becomes "", and an
                                // unparseable value throws, which reaches the catch below and its
                                // network alert.
                                var model = new RecordExDataModel()
                                {
                                    Id = iRecord.Id,
                                    AlarmTime = iRecord.AlarmTime,
                                    Category = iRecord.Category,
                                    Type = iRecord.Type,
                                    Level = iRecord.Level,
                                    Name = iRecord.Name,
                                    Source = iRecord.Source,
                                    Content = iRecord.Content,
                                    Status = iRecord.Status,
                                    Acker = iRecord.Acker,
                                    AckTime = iRecord.AckTime,
                                    Handler = iRecord.Handler,
                                    HandleContent = iRecord.HandleContent,
                                    HandleImage = iRecord.HandleImage,
                                    HandleTime = iRecord.HandleTime,
                                    Grader = iRecord.Grader,
                                    GradeContent = iRecord.GradeContent,
                                    GradeScore = iRecord.GradeScore,
                                    GradeTime = string.IsNullOrEmpty(iRecord.GradeTime) == true ? "" : Convert.ToDateTime(iRecord.GradeTime).ToString("yyyy-MM-dd HH:mm:ss"),
                                };
                                this.BindingContext = model;

                                // Status 3 adds the handle section and status 4 adds both handle
                                // and score. Every other status shows only the acknowledge
                                // section.
                                switch (iRecord.Status)
                                {
                                    case 3: //已处理
                                        {
                                            grid_ack.IsVisible = true;
                                            grid_handle.IsVisible = true;
                                            grid_score.IsVisible = false;
                                        }
                                        break;
                                    case 4: //已评分
                                        {
                                            grid_ack.IsVisible = true;
                                            grid_handle.IsVisible = true;
                                            grid_score.IsVisible = true;
                                        }
                                        break;
                                    default:
                                        {
                                            grid_ack.IsVisible = true;
                                            grid_handle.IsVisible = false;
                                            grid_score.IsVisible = false;
                                        }
                                        break;
                                }

                                // A star is lit when its Id is at most the score, so a score of 3
                                // lights Ids 1 to 3 and resets higher Ids to the normal image.
                                var images = ComConstants.Alarm_CollectionStars;
                                // At a score of 0 or less the loop is skipped and each star keeps
                                // whatever Source it already has.
                                if (iRecord.GradeScore > 0)
                                { 
                                    foreach (var item in images)
                                    {
                                        if (item.Id <= iRecord.GradeScore)
                                            item.Source = item.SourceOn;
                                        else
                                            item.Source = item.SourceNormal;
                                    }
                                }
                                star_images.ItemsSource = images;
                            }
                        }
                        break;
                    default:
                        // Non-Ok statuses show the server's message through the platform IMessage
                        // service.
                        DependencyService.Get<Serve.IMessage>().ShortAlert(msg);
                        break;
                }
            }
            catch
            {
                // Every exception is caught here, including parse errors, and shown with the same
                // weak-network message.
                DependencyService.Get<Serve.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
    }
}
