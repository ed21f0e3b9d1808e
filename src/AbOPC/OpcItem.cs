using libplctag;

namespace JALMENO.AbOPC
{
    /// <summary>
    /// OPC 数据项
    /// </summary>
    public class OpcItem
    {
        /// <summary>
        /// 项名称
        /// </summary>
        public string ItemName { get; set; }

        /// <summary>
        /// 项类型：READ 或 WRITE
        /// </summary>
        public string ItemType { get; set; }

        /// <summary>
        /// 数据类型
        /// </summary>
        public ValueType ValueType { get; set; }

        /// <summary>
        /// 数据个数
        /// </summary>
        public int DataCount { get; set; }

        /// <summary>
        /// PLC 标签
        /// </summary>
        public ITag Tag { get; set; }
    }
}
