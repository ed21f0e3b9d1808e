/*
 * Turns a configured address string of the form name,type,count into an OpcItem that holds a
 * libplctag tag. Parse splits and checks the string, then BuildTag picks the generic Tag<mapper,
 * value> for the type code and count. For STRUCT, GetStructType loads the struct and mapper types
 * from the assemblies named in the StructType and MapperType settings. Parse sets only the tag
 * name and timeout, so the caller must still set the gateway, PLC type, protocol and path on the
 * tag.
 */
using JALMENO.AbOPC;
using libplctag;
using libplctag.DataTypes;
using System;
using System.Reflection;
using ValueType = JALMENO.AbOPC.ValueType;

namespace JALMENO.MCP.Service.AB.Config
{
    /// <summary>
    /// OPC地址解析
    /// </summary>
    public class AddressParser
    {
        /// <summary>
        /// 解析配置
        /// 例：
        /// OPCItemName="D3700,INT,1">
        /// OPCItemName="D3700,R,1">
        /// OPCItemName="D3700,R,3">
        /// OPCItemName="D3700,STRUCT,1132" StructType="Model.dll, Model.ReadDB" MapperType="Reader.dll, Reader.ReadDBMapper"
        /// </summary>
        /// <param name="opcAddress">地址参数</param>
        public static OpcItem Parse(string opcAddress, string structType, string mapperType)
        {
            OpcItem opcItem = new OpcItem();

            // Empty parts are dropped, so "D3700,,INT,1" still yields three parts. StructType and
            // MapperType arrive as separate arguments, so their own commas never reach this split.
            string[] addressItems = opcAddress.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (addressItems.Length != 3)
            {
                throw new Exception($"OPCItemName={opcAddress}配置信息不正确，格式必须为:名称,数据类型,长度 。");
            }

            //变量的名
            var name = addressItems[0].Trim();

            //变量个数
            var dataCount = Convert.ToInt32(addressItems[2]);
            if (dataCount < 1)
            {
                throw new Exception($"OPCItemName={opcAddress}配置信息不正确，数据长度必须大于0，当前长度={dataCount}。");
            }

            // The type code goes in untrimmed because BuildTag trims it. The matching ValueType
            // comes back through the out parameter.
            ITag tag = BuildTag(opcAddress, addressItems[1], dataCount, structType, mapperType, out ValueType valueType);

            opcItem.ValueType = valueType;
            opcItem.DataCount = dataCount;
            opcItem.Tag = tag;
            // The tag name is the trimmed first part, set after construction. For "D3700,R,3" the
            // name is "D3700".
            opcItem.Tag.Name = name;

            // Every parsed tag gets the same three-second timeout.
            opcItem.Tag.Timeout = TimeSpan.FromSeconds(3);

            return opcItem;
        }
        /// <summary>
        /// 构建一个标签
        /// </summary>
        private static ITag BuildTag(string opcAddress, string varType, int dataCount, string structType, string mapperType, out ValueType valueType)
        {
            ITag tag = null;

            // This default is only a starting value, because every case that does not throw
            // assigns its own ValueType.
            valueType = ValueType.Int;
            // Type codes are trimmed and matched case-insensitively, so " r" and "R" both build a REAL tag.
            switch (varType.Trim().ToUpper())
            {
                // Each scalar code follows the same rule: a count of 1 builds a tag over a single
                // value, and a larger count builds one over an array. For "D3700,R,3" this gives
                // Tag<RealPlcMapper, float[]> with ValueType.Real.
                case "X"://0x0001 bit
                    if (dataCount == 1)
                    {
                        tag = new Tag<BoolPlcMapper, bool>();
                    }
                    else
                    {
                        tag = new Tag<BoolPlcMapper, bool[]>();
                    }
                    valueType = ValueType.Bool;
                    break;
                case "B"://0x0002 8-bit
                    if (dataCount == 1)
                    {
                        tag = new Tag<SintPlcMapper, sbyte>();
                    }
                    else
                    {
                        tag = new Tag<SintPlcMapper, sbyte[]>();
                    }
                    valueType = ValueType.Byte;
                    break;
                case "INT"://0x00C3 16-bit integer
                    if (dataCount == 1)
                    {
                        tag = new Tag<IntPlcMapper, Int16>();
                    }
                    else
                    {
                        tag = new Tag<IntPlcMapper, Int16[]>();
                    }
                    valueType = ValueType.Int;
                    break;
                case "DINT"://0x00C4 32-bit integer
                    if (dataCount == 1)
                    {
                        tag = new Tag<DintPlcMapper, Int32>();
                    }
                    else
                    {
                        tag = new Tag<DintPlcMapper, Int32[]>();
                    }
                    valueType = ValueType.DInt;
                    break;
                case "LINT"://0x00C5 64-bit integer
                    if (dataCount == 1)
                    {
                        tag = new Tag<LintPlcMapper, Int64>();
                    }
                    else
                    {
                        tag = new Tag<LintPlcMapper, Int64[]>();
                    }
                    valueType = ValueType.LInt;
                    break;
                case "R"://0x00CA 32-bit floating point(IEEE 754-1985)
                    if (dataCount == 1)
                    {
                        tag = new Tag<RealPlcMapper, float>();
                    }
                    else
                    {
                        tag = new Tag<RealPlcMapper, float[]>();
                    }
                    valueType = ValueType.Real;
                    break;
                case "LR":
                    if (dataCount == 1)
                    {
                        tag = new Tag<LrealPlcMapper, double>();
                    }
                    else
                    {
                        tag = new Tag<LrealPlcMapper, double[]>();
                    }
                    valueType = ValueType.LReal;
                    break;
                case "S"://0x00DA string, 1 byte per character
                    if (dataCount == 1)
                    {
                        tag = new Tag<StringPlcMapper, string>();
                    }
                    else
                    {
                        tag = new Tag<StringPlcMapper, string[]>();
                    }
                    valueType = ValueType.String;
                    break;
                case "STRUCT":   // Structure data type
                    // Only the struct type becomes an array when the count is above 1; the mapper
                    // type is always used as loaded. With the documented "D3700,STRUCT,1132", the
                    // value type becomes ReadDB[].
                    Type structTypeInst = GetStructType(opcAddress, structType, dataCount > 1);
                    Type mapperTypeInst = GetStructType(opcAddress, mapperType);

                    // The mapper goes first and the value type second, the same order as in the
                    // scalar cases. If the loaded types do not meet Tag's generic constraints,
                    // MakeGenericType throws.
                    tag = (ITag)Activator.CreateInstance(typeof(Tag<,>).MakeGenericType(mapperTypeInst, structTypeInst));
                    valueType = ValueType.Struct;
                    break;
                default:
                    throw new Exception($"无效数据类型:{varType}");
            }
            // This applies to every type, struct included, so "D3700,R,3" gets dimensions {1, 3}.
            // A count of 1 leaves ArrayDimensions unset.
            if (dataCount > 1)
            {
                tag.ArrayDimensions = new int[] { 1, dataCount };
            }
            return tag;
        }

        /// <summary>
        /// 根据一个字符串构建Type
        /// </summary>
        /// <param name="isArray">是否是数组</param>
        static Type GetStructType(string opcAddress, string typeAssembly, bool isArray = false)
        {
            #region 数据结构
            // Called for a STRUCT item with no StructType or MapperType attribute, because
            // Configuration passes an empty string for a missing attribute.
            if (string.IsNullOrWhiteSpace(typeAssembly))
            {
                throw new Exception($"项【{opcAddress}】必须配置StructType和MapperType字段。");
            }
            // The setting must give exactly an assembly path and a class name separated by a
            // comma, as in "Model.dll, Model.ReadDB". Both parts are trimmed below.
            var arr = typeAssembly.Split(new string[] { ",", }, StringSplitOptions.RemoveEmptyEntries);

            if (arr.Length != 2)
            {
                throw new Exception($"项【{opcAddress}】的StructType或MapperType字段配置有误，格式为：xxx.dll, xxx.className");
            }

            var dll = arr[0]; var className = arr[1];
            var assembly = Assembly.LoadFrom(dll.Trim());
            // The type is read from a created instance, so the class needs a parameterless
            // constructor. If the name is not found, CreateInstance returns null and GetType then
            // throws, and Configuration reports the error against the item address.
            var instance = assembly.CreateInstance(className.Trim());

            var type = instance.GetType();

            if (isArray)
            {
                type = type.MakeArrayType();
            }
            #endregion
            return type;
        }
    }
}
