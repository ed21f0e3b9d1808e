/*
 * Drives OPCService as a host would, against the in-memory tag table. Each test writes a
 * configuration to a temp file, initializes and starts the service, then checks reads, writes,
 * dispatched states or error messages. Each test uses a fresh tag name because tags with the same
 * gateway, path and name share one stored value.
 */
using libplctag;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using Xunit;

namespace JALMENO.MCP.Service.AB.Tests
{
    /// <summary>
    /// 测试用的结构体
    /// </summary>
    public class Recipe
    {
        public int Id { get; set; }
    }

    /// <summary>
    /// 测试用的结构体映射
    /// </summary>
    public class RecipeMapper : IPlcMapper<Recipe>
    {
    }

    /// <summary>
    /// 宿主驱动 OPCService 的各项工作
    /// </summary>
    public class OPCServiceTests
    {
        private readonly OPCService service = new OPCService { Name = "Svc" };

        /// <summary>
        /// 每个测试独用的 PLC 标签名
        /// </summary>
        private readonly string tag = "T" + Guid.NewGuid().ToString("N");

        internal static string WriteConfig(string xml)
        {
            // A GUID file name keeps parallel tests from sharing a file.
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            File.WriteAllText(file, xml);
            return file;
        }

        private void Start(string items)
        {
            service.Initialize(WriteConfig($"<Config><OPCServer IP='127.0.0.1' UpdateRate='10'>{items}</OPCServer></Config>"));
            service.Start();
        }

        [Fact]
        public void WrittenValuesAreReadBack()
        {
            // R and W use the same PLC tag, so a write to W is read back through R.
            Start($"<OPCItem ItemName='R' OPCItemName='{tag},DINT,1' ItemType='READ'/><OPCItem ItemName='W' OPCItemName='{tag},DINT,1' ItemType='WRITE'/>"
                + $"<OPCItem ItemName='A' OPCItemName='{tag}A,R,3' ItemType='READ'/><OPCItem ItemName='S' OPCItemName='{tag}S,S,1' ItemType='WRITE'/>");

            Assert.True(service.Write("W", "42"));
            Assert.Equal(42, service.Read("R"));
            // The array tag starts as three zeros, sized by the product of ArrayDimensions {1, 3}.
            Assert.Equal(new float[3], (float[])service.Read("A"));
            Assert.True(service.Write("A", new[] { "1.5", "2", "3" }));
            Assert.Equal(new[] { 1.5f, 2f, 3f }, (float[])service.Read("A"));
            Assert.True(service.Write("S", "hello"));
            Assert.Equal("hello", service.Read("S"));
            // 'abc' cannot convert to DInt, so Write returns false and 42 stays stored.
            Assert.False(service.Write("W", "abc"));
            Assert.Equal(42, service.Read("R"));
            // An unknown name throws instead of returning false.
            var ex = Assert.Throws<Exception>(() => service.Read("Nope"));
            Assert.Equal("【Svc】未能找到名称为'Nope'的OPC项", ex.Message);
            service.Release();
        }

        [Fact]
        public void ChangesOfReadItemsReachTheHostUntilStop()
        {
            var states = new BlockingCollection<string>();
            service.StateDispatched += (itemName, state) => states.Add($"{itemName}={(state is Array a ? string.Join(",", a.Cast<object>()) : state)}");
            Start($"<OPCItem ItemName='R' OPCItemName='{tag},DINT,1' ItemType='READ'/><OPCItem ItemName='W' OPCItemName='{tag},DINT,1' ItemType='WRITE'/>"
                + $"<OPCItem ItemName='A' OPCItemName='{tag}A,INT,2' ItemType='READ'/>");
            Assert.True(service.Connected);

            string state;
            // The first poll pass reports each READ item once, in configuration order: R=0, then
            // A=0,0.
            Assert.True(states.TryTake(out state, 5000));
            Assert.Equal("R=0", state);
            Assert.True(states.TryTake(out state, 5000));
            Assert.Equal("A=0,0", state);
            // Nothing arriving within 100 ms shows that unchanged values are not sent again.
            Assert.False(states.TryTake(out state, 100));
            service.Write("W", 7);
            Assert.True(states.TryTake(out state, 5000));
            Assert.Equal("R=7", state);

            service.Stop();
            Assert.False(service.Connected);
            service.Release();
        }

        [Fact]
        public void StructItemIsWrittenAndReadBack()
        {
            var dll = typeof(Recipe).Assembly.Location;
            // StructType and MapperType each give an assembly path, then a comma, then a full type
            // name.
            Start($"<OPCItem ItemName='P' OPCItemName='{tag},STRUCT,1' ItemType='WRITE' StructType='{dll}, {typeof(Recipe).FullName}' MapperType='{dll}, {typeof(RecipeMapper).FullName}'/>");

            // Struct states are stored unconverted, so the Recipe comes back with Id 5.
            Assert.True(service.Write("P", new Recipe { Id = 5 }));
            Assert.Equal(5, ((Recipe)service.Read("P")).Id);
            service.Release();
        }

        [Fact]
        public void FailedInitializeNamesTheService()
        {
            // Initialize wraps the configuration error in a message that starts with the service
            // name in brackets.
            var ex = Assert.Throws<Exception>(() => service.Initialize(WriteConfig("<Config/>")));
            Assert.Equal("【Svc】初始化Service失败,Svc在配置文件中找不到关于OPCServer的信息", ex.Message);
        }
    }
}
