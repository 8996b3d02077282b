/*
 * View models for rotation irrigation programs, their groups and their control points, shaped for
 * display in Xamarin.Forms lists. Several setters derive text and colors from a raw code as it is
 * assigned: a program's Status gives StrStatus and StatusColor, and a point's Address, Status and
 * Value give its label, state text and colors. RoundPointsList implements INotifyPropertyChanged
 * but raises it only for ValueString, ValueColor and UpdateTime. Only those refresh live in a
 * bound view; the other fields keep the values the binding first read.
 */
using AgriIot.CountDown;
using Xamarin.Forms;

namespace AgriIot.Api.Models
{
     /// <summary>
    /// 轮灌程序
    /// </summary>
    public class IotRoundingProgramBrif
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string StartDate { get; set; }
        public string StartTime { get; set; }

        public int MaxV { get; set; }
        public int CycleCount { get; set; }
        public int CycleInterval { get; set; }
        public int GatewayId { get; set; }

        private int _iStatus = 0;
        /// <summary>
        /// Maps the program state codes 0 to 4 (not sent, waiting, running, paused, finished) to a
        /// label and a color. Status 3, for example, sets "程序暂停" in red. A code outside 0 to 4
        /// leaves StrStatus and StatusColor as they were, which is null and the default Color on a
        /// new object. The class raises no change events, so setting Status after binding does not
        /// redraw the row.
        /// </summary>
        public int Status { get => _iStatus; set
            {
                _iStatus = value;
                switch (_iStatus)
                {
                    case 0:
                        StrStatus = "未下发";
                        StatusColor = Color.Green;
                        break;

                    case 1:
                        StrStatus = "等待执行";
                        StatusColor = Color.Green;
                        break;

                    case 2:
                        StrStatus = "正在执行";
                        StatusColor = Color.Green;
                        break;

                    case 3:
                        StrStatus = "程序暂停";
                        StatusColor = Color.Red;
                        break;

                    case 4:
                        StrStatus = "程序结束";
                        StatusColor = Color.Gray;
                        break;
                }
            }
        }
        public int RoundIndex { get; set; }
        public int GroupIndex { get; set; }
        public string ActTime { get; set; }
        public string CreateTime { get; set; }


        /// <summary>
        /// 以下是为了界面显示专用字段
        /// </summary>
        public string StrStatus { get; set; }
        public Color StatusColor { get; set; }
        /// <summary>
        /// Holds a countdown view model for display; nothing in this class assigns it.
        /// </summary>
        public CountDownViewModel TimeDown { get; set; }

    }

    /// <summary>
    /// One group of a rotation program as listed in the UI. IsEnabled starts false, and BgColor is
    /// set by the caller.
    /// </summary>
    public class RoundGroups
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string OpenSpan { get; set; }
        public bool IsEnabled { get; set; } = false;
        public Color BgColor { get; set; }
    }

    /// <summary>
    /// A plain control point record. Unlike RoundPointsList, it derives no display text from
    /// Address, Status or Value.
    /// </summary>
    public class RoundPoints
    {
        public int Id { get; set; }//记录的Id
        public string DeviceName { get; set; }
        public string ComCode { get; set; }
        public int Typeid { get; set; }
        public int Deviceid { get; set; }
        public int Address { get; set; }//控制点标记
        public string DeviceType { get; set; } //设备的类型
        public int OrderNo { get; set; }
        public int PointId { get; set; } = 0;//控制点的Id

        public int Status { get; set; }//实时显示控制点是否正在浇水
        public string Value { get; set; }//实时显示是否在线
        public string UpdateTime { get; set; }//实时显示的更新时间
    }
    /// <summary>
    /// A control point row with display fields computed in its setters.
    /// </summary>
    public class RoundPointsList : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// A single shared instance is created when the type is first used, and GetInstance returns
        /// that same object on every call. The implicit public constructor can still create other,
        /// separate instances.
        /// </summary>
        static readonly RoundPointsList s_instance = new RoundPointsList();

        public static RoundPointsList GetInstance()
        {
            return s_instance;
        }
        public int Id { get; set; }//记录的Id
        public string DeviceName { get; set; }
        public string ComCode { get; set; }
        public int Typeid { get; set; }
        public int Deviceid { get; set; }
        public int OrderNo { get; set; }

        private int m_address = 0;
        /// <summary>
        /// The label is built from DeviceType as it is at the moment Address is assigned.
        /// DeviceType must therefore be set first: if it is still empty, the default branch sets
        /// "控制器", and changing DeviceType later does not recompute OpenName. For example,
        /// DeviceType "双控电动阀" with Address 4 gives "2路 60°". Addresses outside that type's listed
        /// range leave OpenName unchanged.
        /// </summary>
        public int Address { get => m_address; set
            {
                m_address = value;
                var strDt = this.DeviceType;
                switch (strDt)
                {
                    case "双控电动阀":
                        {
                            switch (m_address)
                            {
                                case 0:
                                    OpenName = "1路 30°";
                                    break;
                                case 1:
                                    OpenName = "1路 60°";
                                    break;
                                case 2:
                                    OpenName = "1路 90°";
                                    break;
                                case 3:
                                    OpenName = "2路 30°";
                                    break;
                                case 4:
                                    OpenName = "2路 60°";
                                    break;
                                case 5:
                                    OpenName = "2路 90°";
                                    break;
                            }
                        }
                        break;
                    case "无线电动阀":
                        {
                            switch (m_address)
                            {
                                case 0:
                                    OpenName = "30°";
                                    break;
                                case 1:
                                    OpenName = "60°";
                                    break;
                                case 2:
                                    OpenName = "90°";
                                    break;
                            }
                        }
                        break;
                    case "三通电动球阀":
                        {
                            // Only address 0 means left open; any other address, including
                            // negative ones, gives "右开".
                            OpenName = m_address == 0 ? "左开" : "右开";
                        }
                        break;
                    case "双控电磁阀":
                        {
                            OpenName = m_address == 0 ? "1路" : "2路";
                        }
                        break;
                    case "双控水泵":
                        {
                            OpenName = m_address == 0 ? "1路" : "2路";
                        }
                        break;
                    default:
                        {
                            OpenName = "控制器";
                        }
                        break;

                }
            }
        }

        string m_deviceType = string.Empty;
        public string DeviceType { get => m_deviceType; set => m_deviceType = value; }//设备的类型

        public string OpenName { get; set; }
        public int PointId { get; set; } = 0;//控制点的Idv

        int m_Status = 0;
        /// <summary>
        /// Status 0 gives "正常" and "Green"; any other value gives "异常" and "Red". The colors are
        /// stored as strings for the view to convert, and no change event is raised here.
        /// </summary>
        public int Status
        {
            get => m_Status;
            set
            {
                m_Status = value;
                if (m_Status == 0)
                {
                    StatusString = "正常";
                    StatusColor = "Green";
                }
                else
                {
                    StatusString = "异常";
                    StatusColor = "Red";
                }
            }
        }//实时显示控制点是否正在浇水

        public string StatusString { get; set; }

        string m_value;
        public string Value
        {
            get => m_value;
            set
            {
                m_value = value;

                // Only "1", or "true" in any letter case, counts as on. Null, "0", an empty string
                // or any other text shows "关" with the color "#00a0ea".
                if (m_value != null && (m_value.Equals("1")||m_value.ToLower().Equals("true")))
                {
                    ValueString = "开";
                    ValueColor = "Green";
                }
                else
                {
                    ValueString = "关";
                    ValueColor = "#00a0ea";
                }
                // ValueString and ValueColor are plain auto-properties, so these two events are
                // the only way a bound view learns they changed. No event is raised for Value
                // itself.
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("ValueString"));
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("ValueColor"));
            }
        }//实时显示是否在线

        public string ValueString { get; set; }
        public string ValueColor { get; set; }

        public string StatusColor { get; set; }

        string m_updateTime = string.Empty;
        public string UpdateTime
        {
            get => m_updateTime;
            set
            {
                // Raises a change event under this property's own name, so a bound timestamp
                // updates on every assignment.
                m_updateTime = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("UpdateTime"));
            }
        }//实时显示的更新时间
    }
}
