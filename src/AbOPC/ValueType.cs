/*
 * Item data types; only Struct has no fixed write element type.
 */
namespace JALMENO.AbOPC
{
    /// <summary>
    /// 项的数据类型
    /// </summary>
    public enum ValueType
    {
        Bool, Byte, Int, DInt, LInt, Real, LReal, String, Struct
    }
}
