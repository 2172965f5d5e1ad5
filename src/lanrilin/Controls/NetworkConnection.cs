/*
 * Reports whether the machine is online through two Win32 calls, and picks a MAC address to
 * identify the device. IsConnected first asks sensapi's IsNetworkAlive; only when that reports a
 * LAN connection does wininet's InternetGetConnectedState also run, and its answer replaces the
 * first. GetMac walks the Ethernet adapters and returns the address of the first one whose
 * registry PnP id starts with "PCI", or an empty string.
 */
using System;

using System.Runtime.InteropServices;//引入DllImport特性须添加的一个引用空间
using lanrilin.Controls;

namespace lanrilin.Controls
{
    /// <summary>
    /// 网络连接状态类
    /// </summary>
    public class NetworkConnection
    {
        /// <summary>
        /// The IsNetworkAlive description value for a LAN connection.
        /// </summary>
        private const int LanNetworkConnectedFlag = 1;

        [DllImport("sensapi.dll", EntryPoint = "IsNetworkAlive", SetLastError = true)]
        private static extern bool IsNetworkAlive(out int connectionDescription);

        /// <summary>
        /// 检查当前网络状态
        /// </summary>
        /// <param name="dwFlag">连接状态描述</param>
        /// <param name="dwReserved">保留参数</param>
        /// <returns></returns>
        [DllImport("winInet.dll")]
        private static extern bool InternetGetConnectedState(ref IntPtr dwFlag, int dwReserved);

        /// <summary>
        /// 判断当前网络是否连接
        /// </summary>
        /// <returns></returns>
        public static bool IsConnected
        {
            get
            {
                bool b = false;

                int connectionDescription;
                // Called outside the try block; SetLastError on the import lets GetLastWin32Error
                // read its error code afterwards.
                b = IsNetworkAlive(out connectionDescription);
                try
                {
                    int intLastError = Marshal.GetLastWin32Error();  //返回并捕获由上一个非托管DLL函数调用设置的特殊错误代码
                    // A nonzero error is only logged; b keeps its value.
                    if (intLastError != 0)
                        Log.WriterNormalLog("通过IsNetworkAlive非托管DLL函数，获取网络状态时，遇到异常！");

                    // Any description other than LAN skips the second check. For example, alive
                    // with description 2 returns true without calling wininet.
                    if (b && connectionDescription == LanNetworkConnectedFlag)
                    {
                        IntPtr pointer = new IntPtr();
                        // The connection flags written to pointer are not read, and the reserved
                        // argument must be 0.
                        b = InternetGetConnectedState(ref pointer, 0);

                        intLastError = Marshal.GetLastWin32Error();  //返回并捕获由上一个非托管DLL函数调用设置的特殊错误代码
                        if (intLastError != 0)
                            Log.WriterNormalLog("通过InternetGetConnectedState非托管DLL函数，获取网络状态时，遇到异常！");
                    }
                }
                catch (Exception ex)
                {
                    Log.WriterExceptionLog(ex.Message);
                }
                return b;
            }
        }

        public static string GetMac()
        {
            // 获取网卡硬件地址 
            string AdapterType = "SYSTEM\\CurrentControlSet\\Control\\Network\\{4D36E972-E325-11CE-BFC1-08002BE10318}\\";
            string mac = string.Empty;
            try
            {
                System.Net.NetworkInformation.NetworkInterface[] interfaces = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
                foreach (var item in interfaces)
                {
                    if (item.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Ethernet)
                    {
                        // Adapters reporting an empty physical address are skipped.
                        if (item.GetPhysicalAddress().ToString().Length != 0)
                        {
                            // Each adapter's Connection key is looked up by its Id under the
                            // network adapter class key.
                            string Driver = AdapterType + item.Id + "\\Connection";
                            using Microsoft.Win32.RegistryKey HardWare = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Driver, false);
                            if (HardWare != null)
                            {
                                string Pnp = HardWare.GetValue("PnpInstanceID", "").ToString();
                                int MediaSubType = Convert.ToInt32(HardWare.GetValue("MediaSubType", 0));
                                // Only adapters whose PnP id starts with "PCI" are accepted, and
                                // the first match ends the search.
                                if (Pnp.Length > 3 && Pnp.Substring(0, 3) == "PCI")
                                {
                                    // PhysicalAddress.ToString yields hex digits without
                                    // separators, e.g. 001122334455.
                                    mac = item.GetPhysicalAddress().ToString();
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On an exception the address found so far, still empty, is returned.
                Log.WriterExceptionLog(ex.Message);
            }
            return mac;
        }
    }
}
