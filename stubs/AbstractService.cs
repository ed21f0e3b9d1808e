// 替身：宿主程序（MCP 服务宿主）中服务基类的替身。宿主不在本仓库，这里只有 OPCService 用到的成员。
using System;
using System.Collections.Generic;

namespace JALMENO.MCP.Service
{
    /// <summary>
    /// 宿主加载的服务基类（替身）
    /// </summary>
    public abstract class AbstractService
    {
        /// <summary>
        /// 服务名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 服务发出状态时通知宿主：项名称，状态值
        /// </summary>
        public event Action<string, object> StateDispatched;

        public abstract void Initialize(string file);

        public abstract void Start();

        public abstract void Stop();

        public abstract void Release();

        public abstract object Read(string itemName);

        public abstract bool Write(string itemName, object state);

        public abstract object[] ReadMultibleVars(string[] itemNames);

        public abstract bool WriteMultibleVars(Dictionary<string, object> keyValues);

        /// <summary>
        /// 向宿主发出项的状态
        /// </summary>
        protected void DispatchState(string itemName, object state)
        {
            StateDispatched?.Invoke(itemName, state);
        }
    }
}
