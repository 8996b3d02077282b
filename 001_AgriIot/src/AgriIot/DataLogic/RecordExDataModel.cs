/*
 * Extends the alarm record with handling and grading details. Setting HandleImage splits a
 * comma-separated list into ConditionName items exposed as ImagePaths, then raises
 * NewPropertyChanged for ImagePaths. That event is separate from the inherited PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace AgriIot.DataLogic
{
    public class RecordExDataModel : AlarmDataModel,INotifyPropertyChanged
    {
        private string m_handleImg;
        /// <summary>
        /// 响应人
        /// </summary>
        public new string Acker { get; set; }
        /// <summary>
        /// 处理人
        /// </summary>
        public string Handler { get; set; }
        /// <summary>
        /// 处理内容
        /// </summary>
        public string HandleContent { get; set; }
        /// <summary>
        /// 处理图片
        /// </summary>
        public string HandleImage
        {
            get => m_handleImg;
            set 
            { 
                m_handleImg = value;
                // A null or empty value keeps the previous ImagePaths, yet the event below still
                // fires. A value of "a.png,b.png" yields two items named a.png and b.png.
                if (!string.IsNullOrEmpty(m_handleImg))
                {
                    List<ConditionName> conditionNames = new List<ConditionName>();
                    string[] strList = m_handleImg.Split(",");
                    for (int i = 0; i < strList.Length; i++)
                    {
                        conditionNames.Add(new ConditionName() { Name = strList[i] });                        
                    }
                    ImagePaths = conditionNames.ToArray();
                }
                NewPropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ImagePaths"));
            }

        }

        /// <summary>
        /// Assigned only from the HandleImage setter.
        /// </summary>
        public ConditionName[] ImagePaths { get; private set; }
        /// <summary>
        /// 评价人
        /// </summary>
        public string Grader { get; set; }
        /// <summary>
        /// 评价内容
        /// </summary>
        public string GradeContent { get; set; }
        /// <summary>
        /// 评价时间
        /// </summary>
        public string GradeTime { get; set; }


        /// <summary>
        /// Listeners must subscribe to this event, not to PropertyChanged, to see ImagePaths
        /// updates.
        /// </summary>
        public event PropertyChangedEventHandler NewPropertyChanged;

    }
}
