/*
 * Holds one alarm-linkage trigger for display and toggling. m_status is the single source for
 * Status, BStatus, the two status texts and StatusColor, so the Status setter raises change events
 * for all five names at once; PushModelStr turns the PushMode bit flags into a label.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace AgriIot.DataLogic
{
    /// <summary>
    /// 触发器(报警联动)
    /// </summary>
    public class LinkageModel : INotifyPropertyChanged
    {
        private int m_status;

        public string Id { get; set; }
        public string Name { get; set; }
        public string PointName { get; set; }

        /// <summary>
        /// 触发对象
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// 0 开关OFF 1 开关ON 2 小于 3 大于 4 范围内 5 范围外 6 等于
        /// </summary>
        public int Condition { get; set; }
        public string StrCondition { get; set; }
        public string Content { get; set; }

        /// <summary>
        /// 启用状态 1 启用
        /// </summary>
        public int Status
        {
            get => m_status;
            set
            {
                // Any value other than 1 shows as disabled, and BStatus false writes back 0.
                m_status = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Status"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BStatus"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StrExecStatus"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AllExecStatus"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StatusColor"));
            }
        }

        public bool BStatus
        {
            get => m_status == 1;
            // A switch bound to BStatus goes through the Status setter, so toggling it also
            // refreshes the texts and the color.
            set => Status = value ? 1 : 0;
        }

        public string StrExecStatus
        {
            get { return m_status == 1 ? "启用" : "停用"; }
        }

        public string AllExecStatus
        {
            get { return m_status == 1 ? "已启用" : "已停用"; }
        }

        public Color StatusColor
        {
            // Every value other than 1 gives Gray.
            get { return m_status == 1 ? Color.FromHex("#23AC38") : Color.Gray; }
        }

        /// <summary>
        /// 报警级别
        /// </summary>
        public int Level { get; set; }

        /// <summary>
        /// 报警方式(第1位 邮件, 第0位 短信)
        /// </summary>
        public int PushMode { get; set; }

        public string PushModelStr
        {
            get
            {
                string str = string.Empty;
                // Example: PushMode 3 sets bit 0, giving "短信", and bit 1 appends ",邮件" for
                // "短信,邮件"; 2 gives "邮件"; 0 or 4 give "无", because higher bits are not checked.
                if ((PushMode & 0x01) == 1)
                {
                    str = "短信";
                }
                // Shift binds tighter than &, so this tests (PushMode >> 1) & 1, which is bit 1.
                if ((PushMode >> 1 & 0x01) == 1)
                {
                    str += string.IsNullOrEmpty(str) ? "邮件" : ",邮件";
                }
                return string.IsNullOrEmpty(str) ? "无" : str;
            }
        }
        public string CreateTime { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
