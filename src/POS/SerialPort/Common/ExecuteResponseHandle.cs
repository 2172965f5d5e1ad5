using System.IO.Ports;

namespace POS.SerialPort.Common
{
    /// <summary>
    /// 命令执行完成 返回响应 事件
    /// </summary>
    /// <param name="response"></param>
    public delegate void ExecuteResponseHandle(string response);
}
