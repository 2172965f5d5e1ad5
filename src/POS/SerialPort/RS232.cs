/*
 * Wraps a serial port connected to a scale. The constructor picks a reader class by name through
 * ACSFactory and routes both its parsed weights and port error names to ExecuteResponse. It then
 * configures and opens the port, and throws if the port does not open. The reader's
 * CommDataReceived handles DataReceived directly, so parsing runs on the port's event thread.
 * ClosePort closes and disposes the port, and Changed compares each reading with the previous one.
 */
using POS.SerialPort.ACS;
using POS.SerialPort.Common;
using System;
using sys = System.IO.Ports;

namespace POS.SerialPort
{
   public class RS232
    {
        #region 接收COM口传来的数据
        /// <summary>
        /// 收到的数据经过传入的方法进入处理
        /// </summary>
        public event ExecuteResponseHandle ExecuteResponse;
        /// <summary>
        /// Only the port constructor assigns this; with the name-only constructor it stays null.
        /// </summary>
        public sys.SerialPort SerialPort { get; }
        public string Script { get; set; }
        #endregion

        #region
        /// <summary>
        /// Last value seen by Changed; null until its first call.
        /// </summary>
        private string oldData = null;//上一次数据
        BaseACS electronicScale = null;
        public RS232(string electronicScaleName)
        {
            electronicScale = ACSFactory.GetACS(electronicScaleName);
            // The lambda reads the event when a reading arrives, so handlers added after
            // construction still receive readings.
            electronicScale.CallbackAction = msg => { ExecuteResponse?.Invoke(msg); };
        }
        /// <summary>
        /// Without a reader name, HongHaiACS is used.
        /// </summary>
        public RS232(string mPort, int mBaudrate, int mDatabits, System.IO.Ports.Parity mParity, System.IO.Ports.StopBits mStopbits, string electronicScaleName = "HongHaiACS") :this(electronicScaleName)
        {
            this.SerialPort = new sys.SerialPort
            {
                PortName = mPort,
                BaudRate = mBaudrate,
                DataBits = mDatabits,
                Parity = mParity,
                StopBits = mStopbits,
                RtsEnable = false,
                DtrEnable = false
            };
            // Both handlers are attached before the port is opened, so data that arrives right
            // after opening is handled.
            this.SerialPort.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(electronicScale.CommDataReceived);
            this.SerialPort.ErrorReceived += new System.IO.Ports.SerialErrorReceivedEventHandler(onPortErrorReceived);

            // Open itself throws if the port cannot be opened; this check covers a port that still
            // reports closed.
            if (!OpenPort())
            {
                throw new Exception("串口“" + mPort + "”尚未打开，请稍后再试！");
            }
        }
       
        #endregion

        #region 自定义事件
        /// <summary>
        /// 发生错误
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void onPortErrorReceived(object sender, System.IO.Ports.SerialErrorReceivedEventArgs e)
        {
            // Example: SerialError.Frame arrives as "Frame", on the same event that carries weight
            // strings.
            ExecuteResponse?.Invoke( Enum.GetName(typeof(sys.SerialError), e.EventType));
        }
        #endregion

        #region 开，关串口
        /// <summary>
        /// 开启串口
        /// </summary>
        /// <returns>是否成功开启</returns>
        private bool OpenPort()
        {
            // An already open port is closed and reopened rather than left as it is.
            if (this.SerialPort.IsOpen)
            {
                this.SerialPort.Close();
                this.SerialPort.Open();
            }
            else
            {
                this.SerialPort.Open();
            }
            return this.SerialPort.IsOpen;
        }
        /// <summary>
        /// 关闭串口
        /// </summary>
        public string ClosePort()
        {
            // The port name is returned even when closing fails; errors are swallowed. It returns
            // "" if reading the name itself failed.
            string port = string.Empty;
            try
            {
                port = this.SerialPort.PortName;
                if (this.SerialPort.IsOpen)
                {
                    this.SerialPort.Close();
                }
                this.SerialPort.Dispose();
                return port;
            }
            catch (Exception ex)
            {
                return port;
            }
        }
        #endregion

        /// <summary>
        /// 写入COM口的方法
        /// </summary>
        /// <param name="command"></param>
        public void WritePort(string command)
        {
            // Null or empty commands are ignored; WriteLine appends the port's NewLine.
            if (!string.IsNullOrEmpty(command))
            {
                SerialPort.WriteLine(command);
            }
            else
            {

            }
        }

        /// <summary>
        /// 数据是否有改变
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool Changed(string data)
        {
            // The first call always returns true. For example, "1.20", "1.20", "1.25" return true,
            // false, true. data must not be null once a value has been stored.
            if (oldData == null || !data.Equals(oldData))
            {
                oldData = data;
                return true;
            }
            else {
                return false;
            }
        }
    }
}
