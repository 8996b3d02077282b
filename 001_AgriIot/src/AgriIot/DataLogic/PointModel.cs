/*
 * Represents a controllable point in a list view, where two setters derive display text from raw
 * input. Address turns the output address into a channel or angle label in OpenName according to
 * DeviceType, and Value turns the raw state into on/off text and a color. DeviceType must be set
 * before Address, otherwise the default label 控制器 is chosen. Only ValueString, ValueColor and
 * UpdateTime changes are announced through PropertyChanged.
 */
using System;
using System.ComponentModel;

namespace AgriIot.DataLogic
{
	public class PointModel : INotifyPropertyChanged
	{
		public long Id
		{
			set;
			get;
		}

		/// <summary>
		/// 列表界面中每一个点位标题
		/// </summary>
		public string OpenName
		{
			get;set;
		}

		/// <summary>
		/// 设备名称
		/// </summary>
		public string DeviceName
		{
			set;get;
		}

		/// <summary>
		/// 串口号
		/// </summary>
		public string ComCode
		{
			set;
			get;
		}

		/// <summary>
		/// 设备类型
		/// </summary>
		public string DeviceType
		{
			set;
			get;
		}

		/// <summary>
		/// 点位编号
		/// </summary>
		public int PointId
		{
			set;
			get;
		}

		/// <summary>
		/// 点位名称
		/// </summary>
		public string PointName
		{
			set;
			get;
		}

		/// <summary>
		/// 对应详情中的SettingId
		/// </summary>
		public long PlanId
		{
			get;
			set;
		}

		/// <summary>
		/// 地址
		/// </summary>
		public int Address
		{
			set
			{
				m_address = value;
				// The label depends on DeviceType at the moment of assignment. For 双控电动阀,
				// addresses 0 to 5 cover two channels of three angles each, so 4 gives 2路 60°; an
				// address outside the table leaves OpenName as it was. The two-way types give 1路
				// for 0 and 2路 for any other address.
				switch (DeviceType)
				{
					case "双控电动阀":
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
						break;
					case "无线电动阀":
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
						break;
					case "三通电动球阀":
						// 0 is 左开 and any other address is 右开.
						OpenName = m_address == 0 ? "左开" : "右开";
						break;
					case "双控电磁阀":
						OpenName = m_address == 0 ? "1路" : "2路";
						break;
					case "双控水泵":
						OpenName = m_address == 0 ? "1路" : "2路";
						break;
					case "双路灯光控制器":
						OpenName = m_address == 0 ? "1路" : "2路";
						break;
					default:
						OpenName = "控制器";
						break;
				}
			}
			get
			{
				return m_address;
			}
		}

		private int m_address = 0;

		/// <summary>
		/// 传感器数值显示
		/// </summary>
		public string Value
		{
			set
			{
				m_value = value;
				// Only 1, or true in any letter case, counts as on; null, 0 and all other text
				// give 关.
				if (m_value != null && (m_value.Equals("1") || m_value.ToLower().Equals("true")))
				{
					ValueString = "开";
                    ValueColor = "Green";
                }
				else
				{
					ValueString = "关";
                    ValueColor = "#00a0ea";
				}
				
				// Value itself is not announced, only the two derived display properties.
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ValueString"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ValueColor"));
            }

			get
			{
				return m_value;
			}
		}

		/// <summary>
		/// 开或者关文本显示颜色
		/// </summary>
		public string ValueColor
		{ 
			set;
			get;
		}

		/// <summary>
		/// 传感器是否开启
		/// </summary>
		public string ValueString
		{
			set;
			get;
		}

		/// <summary>
		/// 控制器状态
		/// </summary>
		public int Status
		{
		    set;
		    get;
		}

		private string m_updateTime = string.Empty;

		public string UpdateTime
		{
			set
			{
				m_updateTime = value;
				PropertyChanged?.Invoke(this,new PropertyChangedEventArgs("UpdateTime"));
			}

			get
			{
				return m_updateTime;
			}
		}

		private string m_value;
		public event PropertyChangedEventHandler PropertyChanged;
	}
}
