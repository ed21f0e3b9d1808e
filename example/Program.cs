/*
 * Stands in for the host. It loads the service from the configuration file and service name given
 * as arguments, and prints each dispatched state. It then runs read and write commands from
 * standard input until end of input or 'quit', and finally stops and releases the service.
 */
using System;
using System.Linq;

namespace JALMENO.MCP.Service.AB
{
    /// <summary>
    /// 示例：代替宿主程序加载 OPCService，从标准输入读命令进行读写
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("用法：Example <配置文件> <服务名称>");
                return;
            }
            var service = new OPCService { Name = args[1] };
            service.StateDispatched += (itemName, state) => Console.WriteLine($"state {itemName} = {Format(state)}");
            service.Initialize(args[0]);
            service.Start();
            Console.WriteLine($"Connected: {service.Connected}");

            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                var parts = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    if (parts.Length == 2 && parts[0] == "read")
                    {
                        Console.WriteLine($"{parts[1]} = {Format(service.Read(parts[1]))}");
                    }
                    else if (parts.Length > 2 && parts[0] == "write")
                    {
                        // One value is passed as a string and several as a string array; e.g.
                        // 'write A 1.5 2 3' passes {"1.5","2","3"}.
                        Console.WriteLine(service.Write(parts[1], parts.Length == 3 ? (object)parts[2] : parts.Skip(2).ToArray()));
                    }
                    else if (parts.Length > 0)
                    {
                        Console.WriteLine("命令：read <ItemName> | write <ItemName> <value> [<value> ...] | quit");
                    }
                }
                catch (Exception ex)
                {
                    // A failing command, such as reading an unknown item, prints its message and
                    // the loop goes on.
                    Console.WriteLine(ex.Message);
                }
            }
            service.Stop();
            service.Release();
        }

        /// <summary>
        /// 数组显示为以','连接的元素
        /// </summary>
        private static string Format(object value)
        {
            var array = value as Array;
            // e.g. an int[] {1,2} prints as '1,2', and a null scalar prints as an empty string.
            return array == null ? Convert.ToString(value) : string.Join(",", array.Cast<object>());
        }
    }
}
