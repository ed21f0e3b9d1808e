/*
 * Holds a list of items, each with its own PLC tag, and serializes all tag access through one
 * lock. ConnectSync initializes every tag, then starts a background thread that keeps reading the
 * READ items and raises OnDataChanged when a value differs from the last one seen. Read returns
 * the raw tag value, while Write first converts the state to the item's element type. OpcItems
 * must be set before ConnectSync; Stop ends polling and Release also disposes the tags.
 */
using libplctag;
using Logs;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace JALMENO.AbOPC
{
    /// <summary>
    /// AB PLC 的 OPC 服务器：连接各项的标签，轮询 READ 项并在数据变化时通知，读写标签
    /// </summary>
    public class OPCServer
    {
        /// <summary>
        /// 各数据类型写入标签时的元素类型
        /// </summary>
        private static readonly Dictionary<ValueType, Type> elementTypes = new Dictionary<ValueType, Type>
        {
            { ValueType.Bool, typeof(bool) }, { ValueType.Byte, typeof(sbyte) }, { ValueType.Int, typeof(short) },
            { ValueType.DInt, typeof(int) }, { ValueType.LInt, typeof(long) }, { ValueType.Real, typeof(float) },
            { ValueType.LReal, typeof(double) }, { ValueType.String, typeof(string) }
        };

        /// <summary>
        /// 轮询线程与调用方访问标签共用的锁
        /// </summary>
        private readonly object tagLock = new object();

        /// <summary>
        /// Used only as a prefix in log messages.
        /// </summary>
        private readonly string name;

        private readonly int updateRate;

        /// <summary>
        /// Cleared by Stop on another thread; volatile so the poll loop sees the change and exits.
        /// </summary>
        private volatile bool connected;

        private Thread pollThread;

        /// <summary>
        /// 数据项
        /// </summary>
        public List<OpcItem> OpcItems { get; set; }

        /// <summary>
        /// 连接状态
        /// </summary>
        public bool IsConnected { get { return connected; } }

        /// <summary>
        /// READ 项的数据变化时发出
        /// </summary>
        public event EventHandler<DataChangedEventArgs> OnDataChanged;

        /// <summary>
        /// 构造函数。PLC 型号、协议、地址和路径已由配置写入每个项的标签。
        /// </summary>
        /// <param name="updateRate">轮询间隔（毫秒），0 为不等待</param>
        public OPCServer(string name, PlcType plcType, Protocol protocol, string ip, int port, string path, int updateRate)
        {
            this.name = name;
            this.updateRate = updateRate;
        }

        /// <summary>
        /// 初始化所有标签，然后在后台线程轮询 READ 项
        /// </summary>
        public void ConnectSync()
        {
            // If any Initialize throws, the exception propagates and no poll thread is started.
            lock (tagLock)
            {
                foreach (var item in OpcItems)
                {
                    item.Tag.Initialize();
                }
            }
            connected = true;
            pollThread = new Thread(Poll) { IsBackground = true };
            pollThread.Start();
        }

        /// <summary>
        /// 轮询 READ 项，值与上次读到的不同（首次也算）时发出 OnDataChanged
        /// </summary>
        private void Poll()
        {
            // Owned by the poll thread alone; an item with no entry counts as changed, so each
            // READ item is reported on its first successful read.
            var lastValues = new Dictionary<OpcItem, object>();
            while (connected)
            {
                foreach (var item in OpcItems.Where(r => r.ItemType == "READ"))
                {
                    try
                    {
                        var value = Read(item);
                        object last;
                        if (!lastValues.TryGetValue(item, out last) || !SameValue(last, value))
                        {
                            lastValues[item] = value;
                            OnDataChanged?.Invoke(this, new DataChangedEventArgs { ItemName = item.ItemName, States = value });
                        }
                    }
                    catch (Exception ex)
                    {
                        // The stored last value is kept, so the next successful read is still
                        // compared against it.
                        Logger.Error($"【{name}】读取项'{item.ItemName}'失败,{ex.Message}");
                    }
                }
                // With 0 the loop runs pass after pass without pausing.
                if (updateRate > 0)
                {
                    Thread.Sleep(updateRate);
                }
            }
        }

        /// <summary>
        /// 两个值是否相同，数组逐个元素比较
        /// </summary>
        private static bool SameValue(object a, object b)
        {
            // Equals on two arrays compares references, so two reads of {0,0} would otherwise
            // differ; scalars use Object.Equals, where a boxed int 7 and a boxed long 7 are not
            // equal.
            var x = a as Array;
            var y = b as Array;
            if (x == null || y == null)
            {
                return Equals(a, b);
            }
            return x.Cast<object>().SequenceEqual(y.Cast<object>());
        }

        /// <summary>
        /// 停止轮询
        /// </summary>
        public void Stop()
        {
            // The loop finishes its current pass and sleep before Join returns.
            connected = false;
            pollThread?.Join();
        }

        /// <summary>
        /// 停止轮询并释放所有标签
        /// </summary>
        public void Release()
        {
            // Polling stops first so that no poll read touches a disposed tag.
            Stop();
            foreach (var item in OpcItems)
            {
                item.Tag.Dispose();
            }
        }

        /// <summary>
        /// 从 PLC 读取项的值
        /// </summary>
        public object Read(OpcItem item)
        {
            lock (tagLock)
            {
                return item.Tag.Read();
            }
        }

        /// <summary>
        /// 把状态转换为项的类型后写入 PLC，失败时记录日志并返回 false
        /// </summary>
        public bool Write(OpcItem item, object state)
        {
            try
            {
                var value = state;
                // Struct states go to the tag unconverted.
                if (item.ValueType != ValueType.Struct)
                {
                    var type = elementTypes[item.ValueType];
                    if (item.DataCount > 1)
                    {
                        // A non-array state throws here and Write returns false. The length comes
                        // from the state, not from DataCount; e.g. {"1.5","2","3"} for Real
                        // becomes float {1.5,2,3}.
                        var source = (Array)state;
                        var array = Array.CreateInstance(type, source.Length);
                        for (int i = 0; i < source.Length; i++)
                        {
                            array.SetValue(Convert.ChangeType(source.GetValue(i), type, CultureInfo.InvariantCulture), i);
                        }
                        value = array;
                    }
                    else
                    {
                        // The invariant culture parses '1.5' the same way in every locale; 'abc'
                        // for DInt throws and gives false.
                        value = Convert.ChangeType(state, type, CultureInfo.InvariantCulture);
                    }
                }
                // Setting Value and calling Write stay under one lock, so the poll thread cannot
                // read the tag between them.
                lock (tagLock)
                {
                    item.Tag.Value = value;
                    item.Tag.Write();
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error($"【{name}】写入项'{item.ItemName}'失败,{ex.Message}");
                return false;
            }
        }
    }
}
