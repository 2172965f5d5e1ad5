/*
 * Base for scale readers: subclasses parse serial data in CommDataReceived and send the weight
 * text to CallbackAction.
 */
using System;

namespace POS.SerialPort.ACS
{
    public abstract class BaseACS
    {
        /// <summary>
        /// 接受到COM口返回值的回调
        /// </summary>
        public Action<string> CallbackAction;
        public abstract void CommDataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e);
    }
}
