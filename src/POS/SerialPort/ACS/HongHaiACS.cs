/*
 * Reads whatever bytes are buffered as one frame. Only a frame of exactly 16 bytes whose third
 * byte is 0x53 is used: its six bytes from the fifth on are decoded as text, the dot is removed,
 * and the result goes to the callback.
 */
using POS.SerialPort.Common;
using System;

namespace POS.SerialPort.ACS
{
    /// <summary>
    /// 一体机电子秤
    /// </summary>
    [ACS(ModelName = "一体机电子秤", IsRelease = true)]
    public class HongHaiACS : BaseACS
    {
        public override void CommDataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            try
            {
                //由于部分电子秤读取重量较慢，需要加if语句过滤
                var port = (System.IO.Ports.SerialPort)sender;//读取重量
                if (port == null || !port.IsOpen)  { return; }
                // The short pause lets more of the frame arrive before reading; a frame split
                // across reads will not reach 16 bytes and is dropped.
                System.Threading.Thread.Sleep(50);
                int n = port.BytesToRead;  // 串口收到缓冲区中的字节数
                byte[] buf = new byte[n];
                port.Read(buf, 0, n);
                var str = HexHelper.ByteToHexStr(buf);//转换为十六进制字符串
                // ByteToHexStr emits two digits plus a space per byte, so splitting on spaces
                // yields one token per byte read.
                var arr = str.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (arr.Length==16)
                { 
                    if ("53".Equals(arr[2]))
                    {
                        string[] weigA = new string[6];
                        Array.Copy(arr, 4, weigA, 0, 6);

                        // Example: tokens 30 31 2e 32 33 34 decode to "01.234", which is passed on
                        // as "01234".
                        var weight = HexHelper.GetChsFromHex(String.Join("", weigA)).Replace(".", "");
                        CallbackAction.Invoke(weight);
                    }
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
