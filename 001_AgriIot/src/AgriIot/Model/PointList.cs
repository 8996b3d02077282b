/*
 * Keeps one shared list of IotPoint entries for the whole process, created when the class is first
 * used and reached through GetInstance.
 */
using AgriIot.Api.Models;
using System.Collections.Generic;

namespace AgriIot.DataLogic
{
    /// <summary>
    /// 全数据列表
    /// </summary>
    public class PointList
    {
        /// <summary>
        /// There is no private constructor, so new can still make separate instances; only this one
        /// is shared.
        /// </summary>
        private static readonly PointList s_instance = new PointList();

        public static PointList GetInstance()
        {
            return s_instance;
        }

        private List<IotPoint> m_allAddOperation = new List<IotPoint>();
        public List<IotPoint> AllAddOperation
        {
            set { m_allAddOperation = value; }

            get
            {
                return m_allAddOperation;
            }
        }
    }
}
