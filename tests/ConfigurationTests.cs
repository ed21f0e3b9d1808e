/*
 * Checks how Configuration reads the XML file and how AddressParser turns a 'name,type,count'
 * address into an item. It covers defaults for omitted attributes, the error for each kind of
 * invalid file, and which type code gives which ValueType and tag.
 */
using JALMENO.MCP.Service.AB.Config;
using libplctag;
using System;
using Xunit;
using ValueType = JALMENO.AbOPC.ValueType;

namespace JALMENO.MCP.Service.AB.Tests
{
    /// <summary>
    /// 配置文件与地址解析的规则
    /// </summary>
    public class ConfigurationTests
    {
        [Fact]
        public void MissingAttributesTakeDefaults()
        {
            // ' A ,DINT,1' shows that the tag name is trimmed; ItemType 'read' is upper-cased and
            // 'x' becomes WRITE.
            var config = new Configuration(OPCServiceTests.WriteConfig("<Config><OPCServer IP='127.0.0.1'><OPCItem ItemName='A' OPCItemName=' A ,DINT,1' ItemType='read'/><OPCItem ItemName='B' OPCItemName='A,DINT,1' ItemType='x'/></OPCServer></Config>"), "Svc");

            Assert.Equal(44818, config.Port);
            Assert.Equal(PlcType.ControlLogix, config.PlcType);
            Assert.Equal(Protocol.ab_eip, config.Protocol);
            Assert.Equal("1,0", config.Path);
            Assert.Equal(0, config.UpdateRate);
            Assert.Equal(new[] { "READ", "WRITE" }, config.Items.ConvertAll(r => r.ItemType));
            Assert.Equal("A", config.Items[0].Tag.Name);
            // The gateway is the IP and the port joined by a colon.
            Assert.Equal("127.0.0.1:44818", config.Items[0].Tag.Gateway);
        }

        /// <summary>
        /// In order: no OPCServer, no OPCItem, the malformed address 'A,,DINT', a count of 0, the
        /// unknown code WORD, and STRUCT without StructType and MapperType.
        /// </summary>
        [Theory]
        [InlineData("<Config/>", "找不到关于OPCServer的信息")]
        [InlineData("<Config><OPCServer IP='127.0.0.1'/></Config>", "找不到关于OPCItem的信息")]
        [InlineData("<Config><OPCServer IP='127.0.0.1'><OPCItem ItemName='A' OPCItemName='A,,DINT' ItemType='READ'/></OPCServer></Config>", "格式必须为")]
        [InlineData("<Config><OPCServer IP='127.0.0.1'><OPCItem ItemName='A' OPCItemName='A,DINT,0' ItemType='READ'/></OPCServer></Config>", "数据长度必须大于0")]
        [InlineData("<Config><OPCServer IP='127.0.0.1'><OPCItem ItemName='A' OPCItemName='A,WORD,1' ItemType='READ'/></OPCServer></Config>", "无效数据类型:WORD")]
        [InlineData("<Config><OPCServer IP='127.0.0.1'><OPCItem ItemName='A' OPCItemName='A,STRUCT,1' ItemType='READ'/></OPCServer></Config>", "必须配置StructType和MapperType字段")]
        public void InvalidConfigurationIsRejected(string xml, string message)
        {
            // Only a substring is checked; the service test shows that the full message for a
            // missing OPCServer also names the service.
            var ex = Assert.Throws<Exception>(() => new Configuration(OPCServiceTests.WriteConfig(xml), "Svc"));
            Assert.Contains(message, ex.Message);
        }

        [Theory]
        [InlineData("X", ValueType.Bool)]
        [InlineData("B", ValueType.Byte)]
        [InlineData("INT", ValueType.Int)]
        [InlineData("DINT", ValueType.DInt)]
        [InlineData("LINT", ValueType.LInt)]
        [InlineData("r", ValueType.Real)]
        [InlineData("LR", ValueType.LReal)]
        [InlineData("S", ValueType.String)]
        public void TypeCodeGivesValueTypeAndArrayTag(string code, ValueType valueType)
        {
            // Codes include short and lower-case forms, e.g. 'r' gives Real; gateway and path are
            // passed empty.
            var scalar = AddressParser.Parse($"T,{code},1", "", "");
            var array = AddressParser.Parse($"T,{code},3", "", "");

            Assert.Equal(valueType, scalar.ValueType);
            Assert.Null(scalar.Tag.ArrayDimensions);
            // Generic argument 1 of the tag type is T of Tag<M, T>: a scalar for count 1 and an
            // array for count 3.
            Assert.False(scalar.Tag.GetType().GetGenericArguments()[1].IsArray);
            Assert.Equal(new[] { 1, 3 }, array.Tag.ArrayDimensions);
            Assert.True(array.Tag.GetType().GetGenericArguments()[1].IsArray);
            Assert.Equal(3, array.DataCount);
        }
    }
}
