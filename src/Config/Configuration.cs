/*
 * Reads the service's XML configuration file into connection settings and a list of OpcItems. The
 * constructor loads the document and then calls Initialize. Initialize first reads the attributes
 * of Config/OPCServer, filling defaults for missing ones. It then parses each
 * Config/OPCServer/OPCItem through AddressParser and copies those connection settings onto every
 * item's tag. Any bad item stops the whole load with an error naming the service, the file and the
 * item address.
 */
using JALMENO.AbOPC;
using libplctag;
using System;
using System.Collections.Generic;
using System.Xml;

namespace JALMENO.MCP.Service.AB.Config
{
    public class Configuration
    {
        private XmlDocument doc;

        /// <summary>
        /// Kept only so item errors can name the file they came from.
        /// </summary>
        private string configFileName;

        /// <summary>
        /// OPCServer IP 地址
        /// </summary>
        public string IP { get; private set; }

        /// <summary>
        /// OPCServer 通信端口
        /// </summary>
        public int Port { get; private set; }

        /// <summary>
        /// 连接类型（PLC型号）
        /// </summary>
        public PlcType PlcType { get; private set; }

        /// <summary>
        /// 协议类型
        /// </summary>
        public Protocol Protocol { get; private set; }

        public string Path { get; private set; }

        /// <summary>
        /// 数据更新频率
        /// </summary>
        public int UpdateRate { get; private set; }

        #region ==============OPC 服务配置==============
        /// <summary>
        /// 数据项
        /// </summary>
        public List<OpcItem> Items { get; private set; }
        #endregion

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="configFile">服务配置文件路径</param>
        /// <param name="serviceName">服务名称</param>
        public Configuration(string configFile, string serviceName)
        {
            this.configFileName = configFile;
            doc = new XmlDocument();
            doc.Load(configFile);

            //获配置信息
            Initialize(serviceName);
        }

        /// <summary>
        /// 初始化配置信息
        /// </summary>
        private void Initialize(string serviceName)
        {
            #region  OPC SERVER配置
            XmlNode node = doc.SelectSingleNode("Config/OPCServer");
            if (node != null)
            {
                // IP has no default, so a missing IP attribute throws here, outside the per-item
                // error wrapping.
                IP = node.Attributes["IP"].Value;
                // Defaults apply when an attribute is missing: port 44818, ControlLogix, ab_eip,
                // path "1,0" and update rate 0. Enum names are parsed ignoring case, so
                // "controllogix" is accepted.
                Port = node.Attributes["Port"] == null ? 44818 : Convert.ToInt32(node.Attributes["Port"].Value);
                PlcType = node.Attributes["PlcType"] == null ? PlcType.ControlLogix : (PlcType)Enum.Parse(typeof(PlcType), node.Attributes["PlcType"].Value, true);
                Protocol = node.Attributes["Protocol"] == null ? Protocol.ab_eip : (Protocol)Enum.Parse(typeof(Protocol), node.Attributes["Protocol"].Value, true);
                Path = node.Attributes["Path"] == null ? "1,0" : node.Attributes["Path"].Value;
                UpdateRate = node.Attributes["UpdateRate"] == null ? 0 : Convert.ToInt32(node.Attributes["UpdateRate"].Value);
            }
            else
            {
                throw new Exception(serviceName + "在配置文件中找不到关于OPCServer的信息");
            }
            #endregion

            #region  itemNodes配置
            // The paths start at the document root, so the root element must be named Config.
            XmlNodeList itemNodes = doc.SelectNodes("Config/OPCServer/OPCItem");
            if (itemNodes != null && itemNodes.Count > 0)
            {
                var items = new List<OpcItem>();
                for (int i = 0; i < itemNodes.Count; i++)
                {
                    var itemNode = itemNodes[i];
                    // OPCItemName is read before the try, so a missing one is not wrapped with the
                    // item context.
                    var opcItemName = itemNode.Attributes["OPCItemName"].Value;
                    try
                    {
                        var structType = itemNode.Attributes["StructType"] == null ? string.Empty : itemNode.Attributes["StructType"].Value;
                        var mapperType = itemNode.Attributes["MapperType"] == null ? string.Empty : itemNode.Attributes["MapperType"].Value;
                        var opcitem = AddressParser.Parse(opcItemName, structType, mapperType);
                        opcitem.ItemName = itemNode.Attributes["ItemName"].Value;
                        // Case is ignored, and anything other than "READ" counts as WRITE. For
                        // example, "Read" becomes READ, while "RW" and "Write" become WRITE.
                        opcitem.ItemType = itemNode.Attributes["ItemType"].Value.ToUpper() == "READ" ? "READ" : "WRITE";

                        // The server attributes above must already be read, because each tag takes
                        // its connection settings from them here and not from AddressParser.
                        opcitem.Tag.Gateway = $"{IP}:{Port}";
                        opcitem.Tag.PlcType = PlcType;
                        opcitem.Tag.Protocol = Protocol;
                        opcitem.Tag.Path = Path;

                        items.Add(opcitem);
                    }
                    catch (Exception ex)
                    {
                        // The original exception is kept as the inner exception.
                        throw new Exception(serviceName + "解析配置文件【" + configFileName + "】项地址【" + opcItemName + "】时发生错误：" + ex.Message, ex);
                    }
                }
                // Items is assigned only after every node has parsed, so a failure leaves it
                // unset.
                Items = items;
            }
            else
            {
                throw new Exception(serviceName + "在配置文件中找不到关于OPCItem的信息");
            }
            #endregion
        }
    }
}
