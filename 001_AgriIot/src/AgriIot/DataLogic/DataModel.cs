/*
 * Backs one data point for Xamarin.Forms binding. The raw string assigned to Value drives every
 * derived display field: BooleanValue, the status text in BooleanLamp, the icon in Image, the
 * status picture in ImageColor, and the joined texts FullValue and FullValue3. Setting Name picks
 * a default icon, and the Value setter may then replace it for motor and mode points. The Value
 * setter reads Name and SignalType, and through BooleanValue it also reads DeviceTypeId, so assign
 * those before Value; a null Name makes it throw. Changes reach the UI through PropertyChanged,
 * which only some setters raise.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using AgriIot.Api.Models;

namespace AgriIot.DataLogic
{
    /// <summary>
    /// 数据模型
    /// </summary>
    public class PointDataModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Raw text of the last reading; for the wind-direction point the Value setter replaces it
        /// with compass text.
        /// </summary>
        private string m_value;
        private bool m_isVisible = false;

        /// <summary>
        /// Second reading and its unit, joined by FullValue2 and shown after a slash in FullValue3.
        /// </summary>
        private string m_value2;
        private string m_unit2;
        /// <summary>
        /// Last text computed by WeathValue; it is kept between calls, so an unparsable Value
        /// returns the previous direction, which is empty at first.
        /// </summary>
        private string m_FullValue = string.Empty;
        private bool m_booleanValue;

        private string m_Name;

        /// <summary>
        /// 是否为1控2时第1路
        /// </summary>
        bool m_switching1;
        /// <summary>
        /// 是否为1控2时第2路
        /// </summary>
        bool m_switching2;

        string m_image;
        string m_boolLamp;

        private string m_UpdateTime = string.Empty;

        /// <summary>
        /// Left at the default Color until set, which the getter turns into the fallback green.
        /// </summary>
        private Color m_valueColor;
        /// <summary>
        /// Point主键
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// 显示图像(状态框里的图标)
        /// </summary>
        public string Image
        {
            set
            {
                m_image = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Image"));
            }
            get
            {
                return m_image;
            }
        }


        /// <summary>
        /// 数据类型
        /// </summary>
        public int SignalType { get; set; }

        /// <summary>
        /// 数据类型[1：整型2：浮点型]
        /// </summary>
        public int DataType { get; set; }

        /// <summary>
        /// 设备类型名称
        /// </summary>
        public string DeviceType { get; set; }

        /// <summary>
        /// 设备类型编号
        /// </summary>
        public int DeviceTypeId { get; set; }

        /// <summary>
        /// 显示设备在线状态imagebutton颜色
        /// </summary>
        public string ImageColor { get; set; }

        /// <summary>
        /// Raw read/write mode code; enumRWMode below gives 0 the name ro.
        /// </summary>
        public int RwMode { get; set; }

        /// <summary>
        /// Raw storage code; enumDeviceStore below gives 1 the name Bool.
        /// </summary>
        public int Store { get; set; }

        /// <summary>
        /// 读写方式(RwMode)
        /// </summary>
        public enum enumRWMode
        {
            ro = 0
        }

        /// <summary>
        /// 存储方式(Store): 开关量的存储
        /// </summary>
        public enum enumDeviceStore
        {
            Bool = 1
        }

        /// <summary>
        /// 排序
        /// </summary>
        public int OrderNo { get; set; }

        /// <summary>
        /// 1开关量(1，True为开，-1，False为关)
        /// </summary>
        public string BooleanLamp
        {
            set
            {
                m_boolLamp = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BooleanLamp"));
            }
            get
            {
                return m_boolLamp;
            }
        }

        /// <summary>
        /// 文本值颜色
        /// </summary>
        public Color ValueColor
        {
            set
            {
                m_valueColor = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ValueColor"));
            }

            get
            {
                // Any color whose red channel is 0 is replaced by the fixed green, including the
                // unset default and colors such as pure blue.
                if (m_valueColor.R==0)
                {
                    return Color.FromHex("#23ac38");
                }
                return m_valueColor;
            }
        }

        /// <summary>
        /// 是否显示stackLayout布局
        /// </summary>
        public bool IsVisible
        {
            // Unlike most setters here it raises no PropertyChanged, so bound views see a new
            // value only when they re-read it.
            set
            {
                m_isVisible = value;
            }

            get
            {
                return m_isVisible;
            }
        }

        /// <summary>
        /// 1控2时第1路开关
        /// </summary>
        public bool Switching1
        {
            set
            {
                m_switching1 = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Switching1"));
            }

            get
            {
                return m_switching1;
            }
        }

        /// <summary>
        /// 1控2时第2路开关
        /// </summary>
        public bool Switching2
        {
            set
            {
                m_switching2 = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Switching2"));
            }

            get
            {
                return m_switching2;
            }
        }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name
        {
            set
            {
                m_Name = value;
                // Picks the default icon from the name; the Image setter raises the change, while
                // Name itself raises none.
                Image = GetToileImage(m_Name);
            }

            get
            {
                return m_Name;
            }
        }

        /// <summary>
        /// Maps a point name to an icon file. Exact names are checked first; then any name
        /// containing 温度 or 湿度 falls back to the shared temperature or humidity icon, and any other
        /// name gets an empty string. For example 设备温度 matches its own case and gets
        /// killlamp_temp.png, while 土壤温度 matches no case and gets wendu.png. A null name passes the
        /// switch and then throws at Contains.
        /// </summary>
        private string GetToileImage(string name)
        {
            string image = "";
            switch (name)
            {
                case "PM2.5":
                    image = "pm25.png";
                    break;
                case "ENH3":
                    image = "anqi.png";
                    break;
                case "EH2S":
                    image = "h2s.png";
                    break;
                case "异味数据":
                    image = "yiwei.png";
                    break;
                case "风速":
                    image = "winds.png";
                    break;
                case "风向":
                    image = "windX.png";
                    break;
                case "雨量":
                case "降雨量":
                    image = "rainfall.png";
                    break;
                case "辐射":
                case "太阳辐射":
                    image = "radiation.png";
                    break;
                case "光照":
                case "光照度":
                    image = "Lux.png";
                    break;
                case "气压":
                case "大气压力":
                    image = "pgh.png";
                    break;
                case "CO2":
                case "CO2浓度":
                    image = "co.png";
                    break;
                case "当天虫数":
                    image = "killlamp_day.png";
                    break;
                case "累计虫数":
                    image = "killlamp_count.png";
                    break;
                case "开启时长":
                    image = "killlamp_time.png";
                    break;
                case "信号强度":
                    image = "killlamp_sign.png";
                    break;
                case "是否下雨":
                    image = "killlamp_rain.png";
                    break;
                case "是否倾倒":
                    image = "killlamp_dao.png";
                    break;
                case "电池电压":
                    image = "killlamp_power.png";
                    break;
                case "太阳能板电压":
                    image = "killlamp_sunny.png";
                    break;
                case "设备温度":
                    image = "killlamp_temp.png";
                    break;

                case "启动水位":
                    image = "bz_open_level.png";
                    break;
                case "停止水位":
                    image = "bz_close_level.png";
                    break;
                case "当前水位":
                    image = "bz_now_level.png";
                    break;
                case "电源电压":
                    image = "bz_voltage.png";
                    break;

                case "照度":
                    image = "cq_liangdu.png";
                    break;
                case "虫仓号":
                    image = "cq_chongcanghao.png";
                    break;
                case "下虫仓":
                    image = "cq_xiachongcang.png";
                    break;
                case "上虫仓":
                    image = "cq_shangchongcang.png";
                    break;
                case "当前电机":
                    image = "cq_dangqiandianji.png";
                    break;
                case "电机方向":
                    image = "cq_dianjifangxiang.png";
                    break;
                case "加热":
                    image = "cq_jiare.png";
                    break;
                case "诱虫灯":
                    image = "cq_youchongdeng.png";
                    break;
                case "补光灯":
                    image = "cq_buguangdengBGD.png";
                    break;
                case "屏幕电源":
                    image = "cq_cq_pingmudianyuan.png";
                    break;
                case "振动":
                    image = "cq_zhendong.png";
                    break;
                case "传送带":
                    image = "cq_chuansongdai.png";
                    break;
            }

            // Exact matches win, so the substring checks below only see names that matched no
            // case.
            if (image.Length > 0)
            {
                return image;
            }

            // 温度 is tested before 湿度, so a name containing both gets the temperature icon.
            if (name.Contains("温度"))
            {
                image = @"wendu.png";
            }
            else if (name.Contains("湿度"))
            {
                image = @"shidu.png";
            }
            return image;
        }


        /// <summary>
        /// 文本值
        /// </summary>
        public string Value
        {
            set
            {
                m_value = value;

                // For SignalType 0 the text is parsed as an integer and any nonzero value means
                // true, so 1 gives true and 0 gives false; text that is not an integer leaves
                // BooleanValue as it was.
                if (SignalType == 0)
                {
                    if (int.TryParse(m_value, out int r))
                    {
                        BooleanValue = Convert.ToBoolean(r);
                    }
                }

                //开灯开关状态
                if (m_Name.Equals("开灯"))
                {
                    if (int.TryParse(m_value, out int rslt))
                    {
                        BooleanValue = Convert.ToBoolean(rslt);
                        if (BooleanValue)
                        {
                            BooleanLamp = "开";
                        }
                        else
                        {
                            BooleanLamp = "关";
                        }
                    }
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BooleanLamp"));
                }

                // These two checks do not parse the text; they reuse BooleanValue as left by the
                // SignalType 0 step or by an earlier update.
                if (m_Name.Contains("下雨"))
                {
                    if (BooleanValue)
                    {
                        BooleanLamp = "是";
                    }
                    else
                    {
                        BooleanLamp = "否";
                    }
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BooleanLamp"));
                }

                if (m_Name.Contains("倾倒"))
                {
                    if (BooleanValue)
                    {
                        BooleanLamp = "是";
                    }
                    else
                    {
                        BooleanLamp = "否";
                    }
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BooleanLamp"));
                }

                if(m_Name.Contains("信号"))
                {
                    // Treated as a signal level: above -100 is 强, and -100 or lower is 弱, so -85
                    // gives 强; text that is not an integer keeps the previous label.
                    if(int.TryParse(m_value,out int r))
                    {
                        if(r>-100)
                        {
                            BooleanLamp = "强";
                        }
                        else
                        {
                            BooleanLamp = "弱";
                        }
                    }
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BooleanLamp"));
                }


                // Motor and mode points set both status text and icon, replacing the icon chosen
                // from the name; with unparsable text neither changes, but both notifications
                // still fire.
                if (m_Name.Equals("1号电机") || m_Name.Equals("2号电机"))
                {
                    if (int.TryParse(m_value, out int rt))
                    {
                        BooleanValue = Convert.ToBoolean(rt);
                        if (BooleanValue)
                        {
                            BooleanLamp = "运行";
                            Image = "bz_auto_open.png";
                        }
                        else
                        {
                            BooleanLamp = "停止";
                            Image = "bz_stop_handle.png";
                        }
                    }
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Image"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BooleanLamp"));
                }
                else if (m_Name.Equals("运行模式"))
                {
                    if (int.TryParse(m_value, out int rt))
                    {
                        BooleanValue = Convert.ToBoolean(rt);
                        if (BooleanValue)
                        {
                            BooleanLamp = "自动";
                            Image = "bz_auto_open.png";
                        }
                        else
                        {
                            BooleanLamp = "手动";
                            Image = "bz_stop_handle.png";
                        }
                    }
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Image"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BooleanLamp"));
                }

                // WeathValue is evaluated before the assignment and reads the raw number, so
                // afterwards the getter returns compass text, such as 西风 for 90, rather than the
                // number.
                if (m_Name == "风向")
                {
                    m_value = WeathValue;
                }

                // These notifications go out on every assignment, after all derived fields are
                // updated, so bound views read the finished values.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BooleanValue"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FullValue"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FullValue3"));
            }

            get
            {
                return m_value;
            }
        }

        /// <summary>
        /// 单位
        /// </summary>
        public string Unit
        {
            set;get;
        }

        public string UpdateTime
        {
            set
            {
                m_UpdateTime = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("UpdateTime"));
            }

            get
            {
                return m_UpdateTime;
            }
        }


        /// <summary>
        /// 用于开关量判断和风向数值判断
        /// </summary>
        public bool BooleanValue
        {
            set
            {
                m_booleanValue = value;
                // Type 13 uses its own on and off pictures and every other type uses the online
                // and offline ones; DeviceTypeId is read at this moment, so changing it later does
                // not refresh ImageColor.
                if (DeviceTypeId == 13)
                {
                    ImageColor = m_booleanValue ? @"yugan_on.png" : @"yugan_off.png";
                }
                else
                    ImageColor = m_booleanValue ? @"online.png" : @"offline.png";
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ImageColor"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BooleanValue"));
            }

            get
            {
                return m_booleanValue;
            }
        }

        /// <summary>
        /// Turns the numeric Value into one of eight compass texts by 45-degree sectors centred on
        /// 0, 45, 90 and so on: 0 to 22 and 338 upward give 南风, 90 gives 西风 and 200 gives 北风, and
        /// negative numbers fall into the first branch too. Text that is not an integer returns the
        /// last computed result.
        /// </summary>
        public string WeathValue
        {
            get
            {
                if (int.TryParse(Value, out int rslt))
                {
                    if (rslt < 22.5 || rslt > 337.5)
                    {
                        m_FullValue = "南风";
                    }
                    else if (rslt >= 22.5 && rslt < 67.5)
                    {
                        m_FullValue = "西南风";
                    }
                    else if (rslt >= 67.5 && rslt < 112.5)
                    {
                        m_FullValue = "西风";
                    }
                    else if (rslt >= 112.5 && rslt < 157.5)
                    {
                        m_FullValue = "西北风";
                    }
                    else if (rslt >= 157.5 && rslt < 202.5)
                    {
                        m_FullValue = "北风";
                    }
                    else if (rslt >= 202.5 && rslt < 247.5)
                    {
                        m_FullValue = "东北风";
                    }
                    else if (rslt >= 247.5 && rslt < 292.5)
                    {
                        m_FullValue = "东风";
                    }
                    else if (rslt >= 292.5 && rslt < 337.5)
                    {
                        m_FullValue = "东南风";
                    }
                }

                return m_FullValue;
            }

        }

        /// <summary>
        /// Raw value followed by Unit, so 25 and ℃ give 25℃; a null Unit adds nothing.
        /// </summary>
        public string FullValue
        {
            get
            {
                return m_value + Unit;
            }
        }

        /// <summary>
        /// Write-only; setting it announces only FullValue3, not FullValue2.
        /// </summary>
        public string Value2
        {
            set
            {
                m_value2 = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FullValue3"));
            }
        }

        /// <summary>
        /// Write-only and raises no notification, so a new unit shows only when something else
        /// refreshes FullValue2 or FullValue3.
        /// </summary>
        public string Unit2
        {
            set
            {
                m_unit2 = value;
            }
        }

        public string PointName2
        {
            set;
            get;
        }

        public string FullValue2
        {
            get
            {
                return m_value2 + m_unit2;
            }
        }

        /// <summary>
        /// Both readings joined by a slash, so Value 25, Unit ℃, Value2 60 and Unit2 % give
        /// 25℃/60%.
        /// </summary>
        public string FullValue3
        {
            get
            {
                return FullValue + @"/" + FullValue2;
            }
        }

        /// <summary>
        /// First two characters of Name, or the whole name when it is shorter, so 风速传感 gives 风速; a
        /// null Name throws.
        /// </summary>
        public string PointName3
        {
            get
            {
                if (this.Name.Length>1)
                {
                    return this.Name.Substring(0,2);
                }

                return Name;
            }
        }

        /// <summary>
        /// Other data points held by reference; this class only stores them.
        /// </summary>
        public PointDataModel PointA { set; get; }

        public PointDataModel PointB { set; get; }

        public PointDataModel PointC { set; get; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
