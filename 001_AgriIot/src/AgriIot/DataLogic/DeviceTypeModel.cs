/*
 * Bindable models for device list rows, one class per device layout, from a single reading point
 * up to twelve points. Each class other than DeviceTypePointModel derives from it, and
 * DeviceTypePointModel holds the first two point values and raises PropertyChanged through
 * OnPropertyChanged. Subclasses add more points, switching flags and parameters. Each value setter
 * stores the text and raises its own name plus every derived property whose getter reads it.
 * Derived getters build their result on each read and cache nothing: value text is joined with its
 * unit, and on/off state comes from parsing the text as an integer.
 */
using System.ComponentModel;

namespace AgriIot.DataLogic
{
    /// <summary>
    /// 设备类型列表中的一台设备(第1个点位)
    /// </summary>
    public class DeviceTypeModel : DeviceTypePointModel
    {
        /// <summary>
        /// 点位读写方式(0 只读)
        /// </summary>
        public int RwMode { get; set; }
    }

    /// <summary>
    /// 设备列表项的点位部分(各类设备列表项共用; 各类列表项彼此不是 DeviceTypeModel)
    /// </summary>
    public class DeviceTypePointModel : DeviceBaseModel, INotifyPropertyChanged
    {
        #region 变量
        /// <summary>
        /// Backing fields for the first and second point values, the first update time and the
        /// first-channel switching flag; writing them directly instead of through the properties
        /// raises no notification.
        /// </summary>
        private string m_value;
        private string m_value2;
        private string m_updateTime;
        private bool m_switching1;

        #endregion

        /// <summary>
        /// 序号
        /// </summary>
        public int DeviceNumber { get; set; }

        /// <summary>
        /// 序号文本
        /// </summary>
        public string DeviceNumbers
        {
            // Built on each read; DeviceNumber is an auto-property, so changing it after binding
            // raises no change for this text.
            get { return DeviceNumber.ToString(); }
        }

        /// <summary>
        /// 信号类型(0 开关量)
        /// </summary>
        public int SignalType { get; set; }

        /// <summary>
        /// 点位编号
        /// </summary>
        public long PointId { get; set; }

        /// <summary>
        /// 点位名称
        /// </summary>
        public string PointName { get; set; }

        /// <summary>
        /// 单位
        /// </summary>
        public string Unit { get; set; }

        /// <summary>
        /// 点位值
        /// </summary>
        public string Value
        {
            get { return m_value; }
            set
            {
                // Besides its own name, the setter raises FullValue, BooleanValue and
                // FourFullValue because those getters read m_value; FourFullValue is declared only
                // in FourDeviceTypeList, which relies on this call to refresh when the first value
                // changes.
                m_value = value;
                OnPropertyChanged("Value");
                OnPropertyChanged("FullValue");
                OnPropertyChanged("BooleanValue");
                OnPropertyChanged("FourFullValue");
            }
        }

        /// <summary>
        /// 值和单位
        /// </summary>
        public string FullValue
        {
            // Plain concatenation where null counts as empty: Value "23.5" with Unit "℃" gives
            // "23.5℃", and a null Value with that unit gives just "℃".
            get { return m_value + Unit; }
        }

        /// <summary>
        /// 开关量的值
        /// </summary>
        public bool BooleanValue
        {
            // Recomputed from the stored text on every read, using the ToBoolean rule.
            get { return ToBoolean(m_value); }
        }

        /// <summary>
        /// 第2个点位名称
        /// </summary>
        public string PointName2 { get; set; }

        /// <summary>
        /// 第2个点位单位
        /// </summary>
        public string Unit2 { get; set; }

        /// <summary>
        /// 第2个点位的值
        /// </summary>
        public string Value2
        {
            get { return m_value2; }
            set
            {
                // BooleanValueTwo is declared in TwoWayDeviceTypeModel and FourFullValue in
                // FourDeviceTypeList; raising them here keeps those subclasses current without
                // overriding Value2.
                m_value2 = value;
                OnPropertyChanged("Value2");
                OnPropertyChanged("FullValue2");
                OnPropertyChanged("BooleanValueTwo");
                OnPropertyChanged("FourFullValue");
            }
        }

        /// <summary>
        /// 第2个点位的值和单位
        /// </summary>
        public string FullValue2
        {
            // Same joining as FullValue, but with the second point's own unit Unit2.
            get { return m_value2 + Unit2; }
        }

        /// <summary>
        /// 更新时间
        /// </summary>
        public string UpdateTime
        {
            get { return m_updateTime; }
            set
            {
                // Kept as the text given; nothing here parses or formats it.
                m_updateTime = value;
                OnPropertyChanged("UpdateTime");
            }
        }

        /// <summary>
        /// 第1路正在切换
        /// </summary>
        public bool Switching1
        {
            get { return m_switching1; }
            set
            {
                // Only stores the flag and raises its name; it is not tied to Value, so whoever
                // sets it must also clear it.
                m_switching1 = value;
                OnPropertyChanged("Switching1");
            }
        }

        /// <summary>
        /// 开关量文本转为布尔值("1" 为开)
        /// </summary>
        protected static bool ToBoolean(string value)
        {
            // Any text that parses as a nonzero integer means on: "1", "2" and "-1" give true,
            // while "0", null, empty text, "1.0" and "on" give false because they are zero or fail
            // int.TryParse.
            return int.TryParse(value, out int r) && r != 0;
        }

        protected void OnPropertyChanged(string name)
        {
            // With no subscribers the null-conditional call does nothing; the event carries only
            // the name, so each name passed in must match its property's exact spelling for a
            // listener to match it.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// 单路采集设备(2个点位)
    /// </summary>
    public class OneDeviceTypeList : DeviceTypePointModel
    {
        /// <summary>
        /// 第2个点位编号
        /// </summary>
        public long TwoPointId { get; set; }
    }

    /// <summary>
    /// 采集控制一体设备(1路控制 + 1路采集)
    /// </summary>
    public class ControlDeviceTypeList : DeviceTypePointModel
    {
        /// <summary>
        /// 第2个点位编号
        /// </summary>
        public long TwoPointId { get; set; }
    }

    /// <summary>
    /// 两路控制设备
    /// </summary>
    public class TwoKZDeviceTypeList : TwoWayDeviceTypeModel
    {
    }

    /// <summary>
    /// 两路设备的共同部分(两路控制、三路设备)
    /// </summary>
    public class TwoWayDeviceTypeModel : DeviceTypePointModel
    {
        /// <summary>
        /// Backing fields for the second-channel switching flag, the switchable flag, the second
        /// update time and the two light image paths.
        /// </summary>
        private bool m_switching2;
        private bool m_isSwitch;
        private string m_twoUpdateTime;
        private string m_light1Img;
        private string m_light2Img;

        /// <summary>
        /// 第2路点位编号
        /// </summary>
        public long PointIdTwo { get; set; }

        /// <summary>
        /// 第2路开关状态
        /// </summary>
        public bool BooleanValueTwo
        {
            // Reads Value2 through its property; the base Value2 setter already raises this name,
            // so no setter in this class has to.
            get { return ToBoolean(Value2); }
        }

        /// <summary>
        /// 第2路正在切换
        /// </summary>
        public bool Switching2
        {
            get { return m_switching2; }
            set
            {
                m_switching2 = value;
                OnPropertyChanged("Switching2");
            }
        }

        /// <summary>
        /// 是否可以切换
        /// </summary>
        public bool IsSwitch
        {
            get { return m_isSwitch; }
            set
            {
                // Stored as given, independent of the Switching1 and Switching2 flags.
                m_isSwitch = value;
                OnPropertyChanged("IsSwitch");
            }
        }

        /// <summary>
        /// 第2路更新时间
        /// </summary>
        public string TwoUpdateTime
        {
            get { return m_twoUpdateTime; }
            set
            {
                m_twoUpdateTime = value;
                OnPropertyChanged("TwoUpdateTime");
            }
        }

        /// <summary>
        /// 第1路灯图片
        /// </summary>
        public string Light1Img
        {
            get { return m_light1Img; }
            set
            {
                m_light1Img = value;
                OnPropertyChanged("Light1Img");
            }
        }

        /// <summary>
        /// 第2路灯图片
        /// </summary>
        public string Light2Img
        {
            get { return m_light2Img; }
            set
            {
                m_light2Img = value;
                OnPropertyChanged("Light2Img");
            }
        }
    }

    /// <summary>
    /// 三路设备
    /// </summary>
    public class ThreeDeviceTypeList : TwoWayDeviceTypeModel
    {
        /// <summary>
        /// Third point state owned by this class; TwoWayDeviceTypeModel itself has only two points.
        /// </summary>
        private string m_value3;
        private bool m_switching3;
        private string m_threeUpdateTime;

        /// <summary>
        /// 第2个点位编号
        /// </summary>
        public long TwoPointId { get; set; }

        /// <summary>
        /// 第3个点位编号
        /// </summary>
        public long ThreePointId { get; set; }

        /// <summary>
        /// 第3个点位名称
        /// </summary>
        public string PointNames { get; set; }

        /// <summary>
        /// 第3个点位单位
        /// </summary>
        public string Unit3 { get; set; }

        /// <summary>
        /// 第3个点位的值
        /// </summary>
        public string Value3
        {
            get { return m_value3; }
            set
            {
                // FullValueThree and BooleanValueThree are raised too because both getters read
                // m_value3.
                m_value3 = value;
                OnPropertyChanged("Value3");
                OnPropertyChanged("FullValueThree");
                OnPropertyChanged("BooleanValueThree");
            }
        }

        /// <summary>
        /// 第3个点位的值和单位
        /// </summary>
        public string FullValueThree
        {
            // Value3 "0.3" with Unit3 "MPa" gives "0.3MPa"; a null value or unit adds nothing.
            get { return m_value3 + Unit3; }
        }

        /// <summary>
        /// 第3路开关状态
        /// </summary>
        public bool BooleanValueThree
        {
            // Same rule as channel 1: "0" or text that is not an integer reads as off.
            get { return ToBoolean(m_value3); }
        }

        /// <summary>
        /// 第3路正在切换
        /// </summary>
        public bool Switching3
        {
            get { return m_switching3; }
            set
            {
                m_switching3 = value;
                OnPropertyChanged("Switching3");
            }
        }

        /// <summary>
        /// 第3路更新时间
        /// </summary>
        public string ThreeUpdateTime
        {
            get { return m_threeUpdateTime; }
            set
            {
                m_threeUpdateTime = value;
                OnPropertyChanged("ThreeUpdateTime");
            }
        }
    }

    /// <summary>
    /// 四路采集设备
    /// </summary>
    public class FourDeviceTypeList : DeviceTypePointModel
    {
        /// <summary>
        /// Separate from ThreeDeviceTypeList's third value, since this class sits directly on
        /// DeviceTypePointModel.
        /// </summary>
        private string m_value3;
        private string m_value4;

        public long PointIdTwo { get; set; }
        public long PointIdThree { get; set; }
        public long PointIdFour { get; set; }
        public string PointName3 { get; set; }
        public string PointName4 { get; set; }
        public string Unit3 { get; set; }
        public string Unit4 { get; set; }

        public string Value3
        {
            get { return m_value3; }
            set
            {
                // Also raises FourFullValue, because that summary includes the third value.
                m_value3 = value;
                OnPropertyChanged("Value3");
                OnPropertyChanged("FullValueThree");
                OnPropertyChanged("FourFullValue");
            }
        }

        public string Value4
        {
            get { return m_value4; }
            set
            {
                m_value4 = value;
                OnPropertyChanged("Value4");
                OnPropertyChanged("FullValueFour");
                OnPropertyChanged("FourFullValue");
            }
        }

        public string FullValueThree
        {
            get { return m_value3 + Unit3; }
        }

        public string FullValueFour
        {
            get { return m_value4 + Unit4; }
        }

        /// <summary>
        /// 四个点位的值
        /// </summary>
        public string FourFullValue
        {
            // Joins the four value-and-unit texts with single spaces, e.g. "25℃ 60% 300lx 1.2kPa";
            // if the second value and unit are null the result holds two adjacent spaces. The base
            // Value and Value2 setters raise this name too, so it refreshes when any of the four
            // values changes.
            get { return FullValue + " " + FullValue2 + " " + FullValueThree + " " + FullValueFour; }
        }
    }

    /// <summary>
    /// 阀门类设备(3个点位)
    /// </summary>
    public class ZDFDeviceTypeList : ThreeDeviceTypeList
    {
        /// <summary>
        /// These are separate properties from the inherited ThreePointId and PointNames; setting
        /// one leaves the other unchanged.
        /// </summary>
        public long PointIdThree { get; set; }
        public string PointName3 { get; set; }

        /// <summary>
        /// This member hides Value3 rather than overriding it: a write through a
        /// ThreeDeviceTypeList or base reference runs only the base setter and does not raise
        /// FullValue3.
        /// </summary>
        public new string Value3
        {
            get { return base.Value3; }
            set
            {
                // The base setter first raises Value3, FullValueThree and BooleanValueThree; the
                // FullValue3 alias is raised after them.
                base.Value3 = value;
                OnPropertyChanged("FullValue3");
            }
        }

        public string FullValue3
        {
            // Returns the same text as FullValueThree under the name with a numeric suffix.
            get { return FullValueThree; }
        }
    }

    /// <summary>
    /// 两路六点位设备
    /// </summary>
    public class TwowaySixTypeList : DeviceTypeModel
    {
        /// <summary>
        /// Backing fields for points 3 to 6; points 1 and 2 use the inherited Value and Value2.
        /// </summary>
        private string m_value3;
        private string m_value4;
        private string m_value5;
        private string m_value6;

        public long TwoPointId { get; set; }
        public long ThreePointId { get; set; }
        public string PointNames { get; set; }
        public string PointName4 { get; set; }
        public string PointName5 { get; set; }
        public string PointName6 { get; set; }
        public string Unit3 { get; set; }

        public string Value3
        {
            get { return m_value3; }
            // Each setter in this class raises only its FullValue name, so no notification carries
            // the names Value3 to Value6 themselves.
            set { m_value3 = value; OnPropertyChanged("FullValueThree"); }
        }

        public string Value4
        {
            get { return m_value4; }
            set { m_value4 = value; OnPropertyChanged("FullValue4"); }
        }

        public string Value5
        {
            get { return m_value5; }
            set { m_value5 = value; OnPropertyChanged("FullValue5"); }
        }

        public string Value6
        {
            get { return m_value6; }
            set { m_value6 = value; OnPropertyChanged("FullValue6"); }
        }

        public string FullValueThree
        {
            get { return m_value3 + Unit3; }
        }

        /// <summary>
        /// Points 4, 5 and 6 reuse the units of points 1, 2 and 3: Value4 "18" with Unit "℃" gives
        /// "18℃", and Value6 takes Unit3 just as FullValueThree does.
        /// </summary>
        public string FullValue4
        {
            get { return m_value4 + Unit; }
        }

        public string FullValue5
        {
            get { return m_value5 + Unit2; }
        }

        public string FullValue6
        {
            get { return m_value6 + Unit3; }
        }
    }

    /// <summary>
    /// 六组温湿度采集设备(12个点位,两两一组)
    /// </summary>
    public class ManyDeviceDateList : DeviceTypeModel
    {
        /// <summary>
        /// Thirteen slots so an index equals its point number: slots 3 to 12 hold points 3 to 12,
        /// and slots 0 to 2 stay unused because points 1 and 2 live in Value and Value2.
        /// </summary>
        private readonly string[] m_values = new string[13];

        public long PointIdTwo { get; set; }
        public long PointIdThree { get; set; }
        public long PointId4 { get; set; }
        public long PointId5 { get; set; }
        public long PointId6 { get; set; }
        public long PointId7 { get; set; }
        public long PointId8 { get; set; }
        public long PointId9 { get; set; }
        public long PointId10 { get; set; }
        public long PointId11 { get; set; }
        public long PointId12 { get; set; }

        public string PointName3 { get; set; }
        public string PointName4 { get; set; }
        public string PointName5 { get; set; }
        public string PointName6 { get; set; }

        /// <summary>
        /// Read-only aliases of the name properties; they raise no change notification of their
        /// own.
        /// </summary>
        public string PointNameOne { get { return PointName; } }
        public string PointNameTwo { get { return PointName2; } }
        public string PointNamethree { get { return PointName3; } }
        public string PointNameFour { get { return PointName4; } }
        public string PointNameFive { get { return PointName5; } }
        public string PointNameSix { get { return PointName6; } }

        /// <summary>
        /// Each setter goes through SetValue, which stores the slot and raises both the ValueN name
        /// and the text of the pair it belongs to.
        /// </summary>
        public string Value3 { get { return m_values[3]; } set { SetValue(3, value); } }
        public string Value4 { get { return m_values[4]; } set { SetValue(4, value); } }
        public string Value5 { get { return m_values[5]; } set { SetValue(5, value); } }
        public string Value6 { get { return m_values[6]; } set { SetValue(6, value); } }
        public string Value7 { get { return m_values[7]; } set { SetValue(7, value); } }
        public string Value8 { get { return m_values[8]; } set { SetValue(8, value); } }
        public string Value9 { get { return m_values[9]; } set { SetValue(9, value); } }
        public string Value10 { get { return m_values[10]; } set { SetValue(10, value); } }
        public string Value11 { get { return m_values[11]; } set { SetValue(11, value); } }
        public string Value12 { get { return m_values[12]; } set { SetValue(12, value); } }

        /// <summary>
        /// 第1组(点位1/点位2)
        /// </summary>
        public string FullValue3 { get { return FullValue + "/" + FullValue2; } }
        /// <summary>
        /// Points pair as (3,4), (5,6), (7,8), (9,10) and (11,12); each pair text is built by Pair
        /// from the first index of its pair.
        /// </summary>
        public string FullValueTwoData { get { return Pair(3); } }
        public string FullValueThreeData { get { return Pair(5); } }
        public string FullValueFourData { get { return Pair(7); } }
        public string FullValueFiveData { get { return Pair(9); } }
        public string FullValueSixData { get { return Pair(11); } }

        public ManyDeviceDateList()
        {
            // The row listens to its own event so that a change to Value or Value2 also raises
            // FullValue3, which reads both. This handler is added in the constructor, before any
            // outside subscriber, so FullValue3 reaches all subscribers before later ones receive
            // the original notice.
            PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "Value" || e.PropertyName == "Value2")
                {
                    // Raising FullValue3 runs this handler again, but that name matches neither
                    // test, so the handler does not recurse.
                    OnPropertyChanged("FullValue3");
                }
            };
        }

        private string Pair(int first)
        {
            // Every group takes Unit for its first point and Unit2 for its second: Pair(5) with
            // Value5 "24", Value6 "55", Unit "℃" and Unit2 "%" gives "24℃/55%".
            return m_values[first] + Unit + "/" + m_values[first + 1] + Unit2;
        }

        private void SetValue(int index, string value)
        {
            m_values[index] = value;
            // The order of these names must follow the pair order (3,4) to (11,12) that the index
            // arithmetic below assumes.
            string[] names = { "FullValueTwoData", "FullValueThreeData", "FullValueFourData", "FullValueFiveData", "FullValueSixData" };
            OnPropertyChanged("Value" + index);
            // Integer division maps an index to its pair: 3 and 4 give 0 (FullValueTwoData), 9 and
            // 10 give 3, and 12 gives 4 (FullValueSixData); the Value properties pass only indexes
            // 3 to 12.
            OnPropertyChanged(names[(index - 3) / 2]);
        }
    }

    /// <summary>
    /// 定量控制设备(开关 + 流量 + 模式 + 参数)
    /// </summary>
    public class DingLiangTypeList : DeviceTypeModel
    {
        /// <summary>
        /// Backing fields for the third point, the three parameters and the solenoid-valve
        /// switching flag.
        /// </summary>
        private string m_value3;
        private string m_param1;
        private string m_param2;
        private string m_param3;
        private bool m_switchDianCi;

        public long TwoPointId { get; set; }
        public long PointId3 { get; set; }
        /// <summary>
        /// Point numbers for the three parameters, kept apart from their text values in Param1 to
        /// Param3.
        /// </summary>
        public long Param1Point { get; set; }
        public long Param2Point { get; set; }
        public long Param3Point { get; set; }
        public string Unit3 { get; set; }

        public string Value3
        {
            get { return m_value3; }
            set
            {
                // Raises only Value3; this class derives no combined value-and-unit text from it,
                // even though it has Unit3.
                m_value3 = value;
                OnPropertyChanged("Value3");
            }
        }

        /// <summary>
        /// 工作模式
        /// </summary>
        public string Param1
        {
            get { return m_param1; }
            set
            {
                m_param1 = value;
                OnPropertyChanged("Param1");
            }
        }

        public string Param2
        {
            get { return m_param2; }
            set
            {
                m_param2 = value;
                OnPropertyChanged("Param2");
            }
        }

        public string Param3
        {
            get { return m_param3; }
            set
            {
                m_param3 = value;
                OnPropertyChanged("Param3");
            }
        }

        /// <summary>
        /// 电磁阀正在切换
        /// </summary>
        public bool SwitchDianCi
        {
            get { return m_switchDianCi; }
            set
            {
                // Separate from the inherited Switching1 flag; the value is only stored and
                // raised.
                m_switchDianCi = value;
                OnPropertyChanged("SwitchDianCi");
            }
        }
    }
}
