// 替身：libplctag 包（本机的 NuGet 源没有）的标签类。PLC 是设备，这里用一张内存表代替：
// 所有标签共用，按网关、路径和标签名存放标签值，同名标签看到同一个值。
using System;
using System.Collections.Generic;
using System.Linq;

namespace libplctag
{
    /// <summary>
    /// 值类型为 T、映射为 M 的 PLC 标签
    /// </summary>
    public class Tag<M, T> : ITag where M : IPlcMapper<T>, new()
    {
        /// <summary>
        /// 代替 PLC 内存的表
        /// </summary>
        private static readonly Dictionary<string, object> plcMemory = new Dictionary<string, object>();

        public int[] ArrayDimensions { get; set; }
        public string Gateway { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public PlcType? PlcType { get; set; }
        public Protocol? Protocol { get; set; }
        public TimeSpan Timeout { get; set; }

        /// <summary>
        /// 标签值
        /// </summary>
        public T Value { get; set; }

        object ITag.Value { get { return Value; } set { Value = (T)value; } }

        private string Key { get { return $"{Gateway}|{Path}|{Name}"; } }

        /// <summary>
        /// PLC 中没有该标签时，按默认值建立；数组长度为 ArrayDimensions 之积
        /// </summary>
        public void Initialize()
        {
            lock (plcMemory)
            {
                if (!plcMemory.ContainsKey(Key))
                {
                    plcMemory[Key] = typeof(T).IsArray
                        ? Array.CreateInstance(typeof(T).GetElementType(), ArrayDimensions.Aggregate(1, (a, b) => a * b))
                        : (object)default(T);
                }
            }
        }

        /// <summary>
        /// 从 PLC 读入 Value 并返回
        /// </summary>
        public object Read()
        {
            lock (plcMemory)
            {
                Initialize();
                Value = (T)Copy(plcMemory[Key]);
                return Value;
            }
        }

        /// <summary>
        /// 把 Value 写入 PLC
        /// </summary>
        public void Write()
        {
            lock (plcMemory)
            {
                plcMemory[Key] = Copy(Value);
            }
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// 数组复制一份，使调用方的数组不成为 PLC 的内存
        /// </summary>
        private static object Copy(object value)
        {
            var array = value as Array;
            return array == null ? value : array.Clone();
        }
    }
}
