/*
 * Reads one line per data event from the sending port and passes the first decimal number in it to
 * the callback.
 */
using POS.SerialPort.Common;
using System;
using System.Text.RegularExpressions;

namespace POS.SerialPort.ACS
{
    /// <summary>
    /// 大华电子秤
    /// </summary>
    [ACS(ModelName = "大华电子秤", IsRelease = true)]
    public class DaHuaACS : BaseACS
    {

        /// <summary>
        /// 大华
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void CommDataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            System.IO.Ports.SerialPort port = (System.IO.Ports.SerialPort)sender;
            if (port.IsOpen)
            {
                try
                {
                    // ReadLine blocks until the port's NewLine arrives or the read times out. Any
                    // failure is swallowed by the empty catch, so no callback is made for that
                    // event.
                    var str = port.ReadLine();
                    Regex reg = new Regex(@"(\d+(\.\d+)?)");
                    // Example: "GS 1.235kg" yields "1.235". A line without digits yields "", which
                    // is still passed to the callback.
                    string strWeight = reg.Match(str).ToString();
                    CallbackAction.Invoke(strWeight);

                }
                catch (Exception ex)
                {

                }
            }
        }


    }
}
