namespace AgriIot.Api.Models.Weather
{
    /// <summary>
    /// Weather readings for one position. Most values are strings and need parsing before any
    /// arithmetic; only Rainfall is numeric and reads 0 when unset, while Forecast7Days stays null
    /// until assigned.
    /// </summary>
    public class WeatherInfoDetail
    {
        /// <summary>
        /// 区域
        /// </summary>
        public string Position { get; set; }
        /// <summary>
        /// 天气情况
        /// </summary>
        public string Condition { get; set; }
        /// <summary>
        /// 天气状况图标
        /// </summary>
        public string Icon { get; set; }
        /// <summary>
        /// 湿度
        /// </summary>
        public string Humidity { get; set; }
        /// <summary>
        /// 气温
        /// </summary>
        public string Temp { get; set; }
        /// <summary>
        /// 风向
        /// </summary>
        public string WindDir { get; set; }
        /// <summary>
        /// 风力
        /// </summary>
        public string WindLevel { get; set; }
        /// <summary>
        /// 累积降雨
        /// </summary>
        public double Rainfall { get; set; }
        /// <summary>
        /// 未来7天天气情况
        /// </summary>
        public Forecast7DaysInfoArray[] Forecast7Days { get; set; }
    }
}
