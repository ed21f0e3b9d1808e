/*
 * Exposes one OPCServer as an AbstractService. Initialize reads the configuration, builds the
 * server with its items, and subscribes OnDataChanged so each change is passed on through
 * DispatchState. Start, Stop and Release hand off to the server, and Read and Write first find the
 * item by its ItemName. Initialize must run first, because until then opcServer is null and only
 * Connected checks for that.
 */
using JALMENO.AbOPC;
using JALMENO.MCP.Service.AB.Config;
using Logs;
using System;
using System.Collections.Generic;
using System.Linq;

namespace JALMENO.MCP.Service.AB
{
    /// <summary>
    /// OPCServer的服务
    /// </summary>
    public class OPCService : AbstractService
    {
        private OPCServer opcServer;

        /// <summary>
        /// 连接状态
        /// </summary>
        public bool Connected { get { return opcServer?.IsConnected == true; } }

        public override void Initialize(string file)
        {
            try
            {
                var config = new Configuration(file, Name);

                // The parsed items are handed to the server here, and GetItem later searches this
                // same list.
                opcServer = new OPCServer(Name, config.PlcType, config.Protocol, config.IP, config.Port, config.Path, config.UpdateRate)
                {
                    OpcItems = config.Items
                };
                opcServer.OnDataChanged += OnDataChanged;
                Logger.Info($"【{Name}】添加项成功，共{config.Items.Count()}项。");
            }
            catch (Exception ex)
            {
                // Configuration errors reach the caller here under the service name, with only the
                // message text of the original exception.
                throw new Exception($"【{Name}】初始化Service失败,{ex.Message}");
            }
        }
        /// <summary>
        /// opcServer数据变化时，发出通知
        /// </summary>
        private void OnDataChanged(object sender, DataChangedEventArgs e)
        {
            // The event's ItemName and States are passed on as they are.
            DispatchState(e.ItemName, e.States);
        }

        public override void Release()
        {
            opcServer.Release();
        }

        public override void Start()
        {
            opcServer.ConnectSync();
        }

        public override void Stop()
        {
            opcServer.Stop();
        }

        public override object Read(string itemName)
        {
            var item = GetItem(itemName);
            return opcServer.Read(item);
        }

        public override bool Write(string itemName, object state)
        {
            var item = GetItem(itemName);
            return opcServer.Write(item, state);
        }

        /// <summary>
        /// OPCItem by ItemName
        /// </summary>
        private OpcItem GetItem(string itemName)
        {
            // Names match exactly and are case-sensitive. If two items share a name, the first
            // configured one is used.
            var item = opcServer.OpcItems.FirstOrDefault(r => r.ItemName == itemName);
            if (item == null)
                throw new Exception($"【{Name}】未能找到名称为'{itemName}'的OPC项");
            return item;
        }

        public override object[] ReadMultibleVars(string[] itemNames)
        {
            // Batch reads and writes are not supported; callers must use Read and Write one item
            // at a time.
            throw new NotImplementedException($"【{Name}】未实现该方法");
        }

        public override bool WriteMultibleVars(Dictionary<string, object> keyValues)
        {
            throw new NotImplementedException($"【{Name}】未实现该方法");
        }
    }
}
