/*
 * Describes a camera stream for a video control. VideoType picks which of two SDK players is
 * meant, VideoParams holds the type, address, port and credentials, and CustomVideoView exposes
 * one VideoParams plus start and stop signals. Page code calls SetParams to fill in the parameters
 * and then Start. Start and Stop each flip their own bindable bool, so every call produces a
 * change notification, and an observer can then read the parameters through GetParams. Both flags
 * bind two-way by default, so a bound source also sees each flip.
 */
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace AgriIot.Views
{
    /// <summary>
    ///     播放的视频类型
    /// </summary>
    public enum VideoType
    {
        /// <summary>
        ///     大华SDK视频控件
        /// </summary>
        DaHua,

        /// <summary>
        ///     海康SDK视频控件
        /// </summary>
        HaiKang
    }

    /// <summary>
    ///     视频SDK播放器需要的参数
    /// </summary>
    public class VideoParams
    {
        /// <summary>
        ///     端口
        /// </summary>
        private int m_port;

        /// <summary>
        ///     摄像头支持的视频格式
        /// </summary>
        private VideoType m_type;

        /// <summary>
        /// The only constructor overwrites these, so the empty strings never survive construction,
        /// and null arguments are stored as null.
        /// </summary>
        private string m_ip = string.Empty;
        private string m_account = string.Empty;
        private string m_password = string.Empty;

        /// <summary>
        ///     构造
        /// </summary>
        /// <param name="type">视频类型</param>
        /// <param name="ip">IP地址</param>
        /// <param name="port">端口</param>
        /// <param name="account">账户</param>
        /// <param name="password">密码</param>
        public VideoParams(VideoType type, string ip, int port, string account, string password)
        {
            // Arguments are stored as given, without validation.
            m_type = type;
            m_ip = ip;
            m_port = port;
            m_account = account;
            m_password = password;
        }

        /// <summary>
        /// IP地址
        /// </summary>
        public string IP
        {
            get => m_ip;
            set => m_ip = value;
        }

        /// <summary>
        /// 摄像头端口
        /// </summary>
        public int Port
        {
            get => m_port;
            set => m_port = value;
        }

        /// <summary>
        /// 摄像头账户
        /// </summary>
        public string Account
        {
            get => m_account;
            set => m_account = value;
        }

        /// <summary>
        /// 摄像头密码
        /// </summary>
        public string Password
        {
            get => m_password;
            set => m_password = value;
        }

        /// <summary>
        /// 视频类型
        /// </summary>
        public VideoType Type
        {
            get => m_type;
            set => m_type = value;
        }
    }

    /// <summary>
    ///     自定义视频播放控件
    /// </summary>
    public class CustomVideoView : View
    {
        /// <summary>
        /// One instance lives for the control's lifetime; SetParams mutates it in place rather than
        /// replacing it.
        /// </summary>
        private VideoParams m_params = new VideoParams(VideoType.DaHua, "192.168.1.108", 37777, "<account>", "<password>");

        public static readonly BindableProperty StartVideoProperties = BindableProperty.Create(
        propertyName: "StartVideo",
        returnType: typeof(bool),
        declaringType: typeof(CustomVideoView),
        defaultValue: false,
        defaultBindingMode: BindingMode.TwoWay);

        public bool StartVideo
        {
            get => (bool)GetValue(StartVideoProperties);
            set => SetValue(StartVideoProperties, value);
        }

        public static readonly BindableProperty StopVideoProperty = BindableProperty.Create(
            propertyName: "StopVideo",
            returnType: typeof(bool),
            declaringType: typeof(CustomVideoView),
            defaultValue: false,
            defaultBindingMode: BindingMode.TwoWay);
        public bool StopVideo
        {
            get => (bool)GetValue(StopVideoProperty);
            set => SetValue(StopVideoProperty, value);
        }

        /// <summary>
        ///     获取摄像机的参数
        /// </summary>
        /// <returns></returns>
        public VideoParams GetParams()
        {
            // Returns the live instance, so a caller holding it sees later SetParams changes, and
            // its own edits change what the control uses.
            return m_params;
        }

        /// <summary>
        ///     设置播放器的播放参数
        /// </summary>
        /// <param name="type">视频类型</param>
        /// <param name="ip">IP</param>
        /// <param name="port">Port</param>
        /// <param name="account">账号</param>
        /// <param name="password">密码</param>
        public void SetParams(VideoType type, string ip, int port, string account, string password)
        {
            // Call this before Start, since Start only flips a flag and the observer reads
            // whatever the parameters hold at that moment.
            m_params.Type = type;
            m_params.IP = ip;
            m_params.Port = port;
            m_params.Account = account;
            m_params.Password = password;
        }

        /// <summary>
        ///     更新视频播放属性
        /// </summary>
        public void Start()
        {
            // Flipped rather than set to true so each call changes the value; true or false here
            // does not mean playing or stopped.
            StartVideo = !StartVideo;
        }

        /// <summary>
        ///     停止视频播放
        /// </summary>
        public void Stop()
        {
            // Flipped the same way as StartVideo. The two flags are independent, so Stop does not
            // reset StartVideo.
            StopVideo = !StopVideo;
        }
    }
}
