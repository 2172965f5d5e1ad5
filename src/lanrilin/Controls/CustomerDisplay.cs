/*
 * Sends text to a serial customer display. The port settings from the constructor are kept, and
 * each DisplayData call opens the port, writes one command and closes the port again. DispiayType
 * decides whether that command is the clear-screen byte or an indicator-plus-text command.
 */
using System;
using System.IO.Ports;
using System.Text;

namespace lanrilin.Controls
{
    /// <summary>
    /// 串口客显
    /// </summary>
    public class CustomerDisplay
    {
        private readonly string portName;
        private readonly int baudRate;
        private readonly StopBits stopBits;
        private readonly int dataBits;

        public CustomerDispiayType DispiayType { get; set; }

        /// <param name="stopBits">"1.5" 或 StopBits 的数值/名称</param>
        public CustomerDisplay(string portName, int baudRate, string stopBits, int dataBits)
        {
            this.portName = portName;
            this.baudRate = baudRate;
            // "1.5" is handled apart because Enum.Parse accepts only names or integers,
            // case-insensitively; for example "1" gives One and "two" gives Two.
            this.stopBits = stopBits == "1.5" ? StopBits.OnePointFive : (StopBits)Enum.Parse(typeof(StopBits), stopBits, true);
            this.dataBits = dataBits;
        }

        /// <summary>
        /// 清屏发送 CLR(0x0C);否则 ESC s 点亮对应指示灯,再 ESC Q A 显示数据,以 CR 结束
        /// </summary>
        public void DisplayData(string data)
        {
            byte[] command;
            if (DispiayType == CustomerDispiayType.Clear)
            {
                command = new byte[] { 0x0C };
            }
            else
            {
                // With DispiayType value n and data "12.50", the bytes are ESC 's' n, ESC 'Q' 'A',
                // "12.50", CR. ASCII encoding turns any non-ASCII character into '?'.
                command = Encoding.ASCII.GetBytes("\x1Bs" + (int)DispiayType + "\x1BQA" + data + "\r");
            }
            // The port is disposed, and so closed, right after the write on every call.
            using (SerialPort port = new SerialPort(portName, baudRate, Parity.None, dataBits, stopBits))
            {
                port.Open();
                port.Write(command, 0, command.Length);
            }
        }
    }
}
