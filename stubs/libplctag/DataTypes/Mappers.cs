// 替身：libplctag 包（本机的 NuGet 源没有）中的映射类，各对应一个标量及其数组。
namespace libplctag.DataTypes
{
    /// <summary>
    /// Empty here; libplctag's mappers encode and decode the tag bytes.
    /// </summary>
    public class BoolPlcMapper : IPlcMapper<bool>, IPlcMapper<bool[]>
    {
    }

    public class SintPlcMapper : IPlcMapper<sbyte>, IPlcMapper<sbyte[]>
    {
    }

    public class IntPlcMapper : IPlcMapper<short>, IPlcMapper<short[]>
    {
    }

    public class DintPlcMapper : IPlcMapper<int>, IPlcMapper<int[]>
    {
    }

    public class LintPlcMapper : IPlcMapper<long>, IPlcMapper<long[]>
    {
    }

    public class RealPlcMapper : IPlcMapper<float>, IPlcMapper<float[]>
    {
    }

    public class LrealPlcMapper : IPlcMapper<double>, IPlcMapper<double[]>
    {
    }

    public class StringPlcMapper : IPlcMapper<string>, IPlcMapper<string[]>
    {
    }
}
