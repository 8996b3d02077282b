/*
 * A data model for one application module shown in user management. The Images getter picks an
 * icon file from the module's Id every time it is read, so the icon follows Id rather than
 * whatever was stored through the setter.
 */
using System;

namespace AgriIot.Api.Models.Weather
{
    /// <summary>
    /// 用户管理的应用模块
    /// </summary>
    public class UserModule
    {
        public string Uri { get; set; }
        private int m_id;
        public int Id
        {
            get =>  m_id;
            set
            {
                m_id  = value;
            }
        }
        public string Name { get; set; }


        public string ForeName { get; set; }
        public string BackName { get; set; }
        private string m_images;
        public string Images
        {
            get
            {
                // m_images is overwritten on every read, so a value given to the Images setter is
                // replaced before it is returned. For example, Id 9 gives "home_video.png", and an
                // unlisted Id such as 3 falls to the default "home_device.png".
                switch (m_id)
                {
                    case 6://数据统计
                        m_images = "home_stat.png";
                        break;

                    case 7://专家决策--轻症人员集中康养定制
                        m_images = "shoubu_on.png";
                        break;

                    case 9://监控视频
                        m_images = "home_video.png";
                        break;
                    case 14://园区车间
                        m_images = "home_learn.png";
                        break;
                    default://物联设备
                        m_images = "home_device.png";
                        break;
                }
                return m_images;
            }
            set { m_images = value; }
        }
    }
}
