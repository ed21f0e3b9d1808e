// 替身：libplctag 包（本机的 NuGet 源没有）的替身，只含本项目用到的成员。
using System;

namespace libplctag
{
    /// <summary>
    /// PLC 标签
    /// </summary>
    public interface ITag : IDisposable
    {
        int[] ArrayDimensions { get; set; }
        string Gateway { get; set; }
        string Name { get; set; }
        string Path { get; set; }
        PlcType? PlcType { get; set; }
        Protocol? Protocol { get; set; }
        TimeSpan Timeout { get; set; }
        object Value { get; set; }
        void Initialize();
        object Read();
        void Write();
    }

    /// <summary>
    /// 标签值 T 与 PLC 数据之间的映射
    /// </summary>
    public interface IPlcMapper<T>
    {
    }
}
