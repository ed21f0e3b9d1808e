using System;

namespace JALMENO.AbOPC
{
    /// <summary>
    /// 数据变化事件参数
    /// </summary>
    public class DataChangedEventArgs : EventArgs
    {
        /// <summary>
        /// 项名称
        /// </summary>
        public string ItemName { get; set; }

        /// <summary>
        /// 新的值
        /// </summary>
        public object States { get; set; }
    }
}
