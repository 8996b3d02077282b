/*
 * Shows the measurement points of one device in a grid and lets the user open a point's history or
 * the device's basic info. Each time the page appears, PointInitAsync fetches the points through
 * ApiClient, copies them into PointDataModel items in m_pointDataList, binds them to CvwPoints and
 * sizes the view for three items per row. Tapping a point pushes HistoricalDataPage with its id,
 * name and unit, and the back button pops the page.
 */
using AgriIot.Api;
using AgriIot.DataLogic;
using AgriIot.Serve;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WeatherPointPage : ContentPage
    {
        /// <summary>
        /// Set by the first back tap and never reset, so later back taps on this instance do
        /// nothing.
        /// </summary>
        private bool m_disposed;
        private readonly int m_deviceId;
        private List<PointDataModel> m_pointDataList = new List<PointDataModel>();

        public WeatherPointPage(int id, string name)
        {
            InitializeComponent();
            m_deviceId = id;
            lblTitle.Text = name;
        }

        /// <summary>
        /// Runs on every appearance, including a return from a pushed page, so the points are
        /// fetched again each time.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await PointInitAsync(m_deviceId);
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        private async global::System.Threading.Tasks.Task PointInitAsync(int id)
        {
            int rows = 0;
            // Cleared first, so a failed request or a non-zero status leaves an empty list and a
            // view 10 units high rather than stale points.
            m_pointDataList.Clear();

            try
            {
                var res = await ApiClient.GetInstance().GetDevicePointsAsync(id);

                if (res.Status == 0)
                {

                    var pointDatas = res.Result;
                    if (pointDatas != null)
                    {
                        for (int i = 0; i < pointDatas.Length; ++i)
                        {
                            // Timestamps that fail to parse are shown as "01-01 00:00:00". Parsed
                            // ones drop the year and keep month through second.
                            m_pointDataList.Add(new PointDataModel
                            {
                                Id = pointDatas[i].Id,
                                Name = pointDatas[i].Name,
                                SignalType = pointDatas[i].SignalType,
                                DataType = pointDatas[i].DataType,
                                RwMode = pointDatas[i].RwMode,
                                Value = pointDatas[i].Value,
                                Unit = pointDatas[i].Unit,
                                UpdateTime = DateTime.TryParse(pointDatas[i].UpdateTime, out var date) ? date.ToString("MM-dd HH:mm:ss") : "01-01 00:00:00"
                            });
                        }
                    }

                    CvwPoints.ItemsSource = m_pointDataList;
                }
            }
            catch
            {
                // Any exception from the request or the mapping is reported with a short alert,
                // and the height is still recalculated below.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }

            // Rows are three items each, rounded up: 7 points give ceil(7/3) = 3 rows, so the
            // height becomes 100 * 3 + 10 = 310.
            rows = decimal.ToInt32(Math.Ceiling((decimal)m_pointDataList.Count / 3));

            CvwPoints.HeightRequest = 100 * rows + 10;
        }

        private void text_Click(object sender, EventArgs e)
        {
            // The sender is expected to be the tapped item's Grid, whose BindingContext is its
            // PointDataModel. Any other sender or context is ignored.
            var grdText = sender as Grid;

            if (grdText != null)
            {
                var data = grdText.BindingContext as PointDataModel;

                if (data != null)
                    Navigation.PushAsync(new HistoricalDataPage(data.Id, data.Name, data.Unit));
            }
        }

        private void IbtnMore_Click(object sender, EventArgs e)
        {
            Navigation.PushAsync(new BasicInfoPage(m_deviceId));
        }
    }
}
