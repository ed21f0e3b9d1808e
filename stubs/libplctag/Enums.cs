// 替身：libplctag 包（本机的 NuGet 源没有）的替身，只含本项目用到的成员。
namespace libplctag
{
    /// <summary>
    /// PLC 型号
    /// </summary>
    public enum PlcType
    {
        ControlLogix, Plc5, Slc500, LogixPccc, Micro800, MicroLogix, Omron
    }

    /// <summary>
    /// 通信协议
    /// </summary>
    public enum Protocol
    {
        ab_eip, modbus_tcp
    }
}
