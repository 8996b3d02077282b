/*
 * Holds a single file type string and has no logic.
 */
using System;

namespace AgriIot.DataLogic
{
    public class FileType
    {
        /// <summary>
        /// 文件类型
        /// </summary>
        public string Type { get; set; }
    }
}
