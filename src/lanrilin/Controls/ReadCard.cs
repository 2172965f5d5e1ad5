/*
 * Polls a USB card reader once a second through the mwrf32.dll API and publishes the serial number
 * of the card it detects. init opens the device, stores the handle in the shared icdev field and
 * starts a background task that calls ReadCardInfo while the launch flag stays true. ReadCardInfo
 * writes each result into CardInfo, whose setter raises OnValueChanged only when the text differs
 * from the last read. CloseConnection clears launch, detaches every handler and releases the
 * device; ReadCardInfo calls it itself when the reader returns a negative status.
 */
using System;
using System.Text;

namespace lanrilin.Controls
{
    class ReadCard
    {
        /// <summary>
        /// Each import binds an entry point of mwrf32.dll with the stdcall convention, and each
        /// returns a status code. Of these, the class calls only rf_usbinit, rf_beep, rf_exit,
        /// rf_card, hex_a and rf_halt.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("mwrf32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "rf_usbinit")]
        public static extern int rf_usbinit();

        [System.Runtime.InteropServices.DllImport("mwrf32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "rf_exit")]
        public static extern Int16 rf_exit(Int32 icdev);

        [System.Runtime.InteropServices.DllImport("mwrf32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "rf_beep")]
        public static extern Int16 rf_beep(Int32 icdev, Int32 msec);

        [System.Runtime.InteropServices.DllImport("mwrf32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "rf_get_status")]
        public static extern Int16 rf_get_status(Int32 icdev, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray)] byte[] state);

        [System.Runtime.InteropServices.DllImport("mwrf32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "rf_load_key")]
        public static extern Int16 rf_load_key(Int32 icdev, Int32 mode, Int32 secnr, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray)] byte[] keybuff);
        [System.Runtime.InteropServices.DllImport("mwrf32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "rf_load_key_hex")]
        public static extern Int16 rf_load_key_hex(Int32 icdev, Int32 mode, Int32 secnr, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray)] byte[] keybuff);
        [System.Runtime.InteropServices.DllImport("mwrf32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "a_hex")]
        public static extern Int16 a_hex([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray)] byte[] asc, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray)] byte[] hex, Int32 len);
        [System.Runtime.InteropServices.DllImport("mwrf32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "hex_a")]
        public static extern Int16 hex_a([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray)] byte[] hex, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray)] byte[] asc, Int32 len);

        [System.Runtime.InteropServices.DllImport("mwrf32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "rf_reset")]
        public static extern Int16 rf_reset(Int32 icdev, Int32 msec);
        [System.Runtime.InteropServices.DllImport("mwrf32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "rf_request")]
        public static extern Int16 rf_request(Int32 icdev, Int32 mode, out UInt16 tagtype);
        [System.Runtime.InteropServices.DllImport("mwrf32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "rf_anticoll")]
        public static extern Int16 rf_anticoll(Int32 icdev, Int32 bcnt, out UInt32 snr);
        [System.Runtime.InteropServices.DllImport("mwrf32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "rf_select")]
        public static extern Int16 rf_select(Int32 icdev, UInt32 snr, out byte size);
        [System.Runtime.InteropServices.DllImport("mwrf32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "rf_card")]
        public static extern Int16 rf_card(Int32 icdev, Int32 mode, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray)] byte[] snr);
        [System.Runtime.InteropServices.DllImport("mwrf32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "rf_authentication")]
        public static extern Int16 rf_authentication(Int32 icdev, Int32 mode, Int32 secnr);
        [System.Runtime.InteropServices.DllImport("mwrf32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "rf_authentication_2")]
        public static extern Int16 rf_authentication_2(Int32 icdev, Int32 mode, Int32 keynr, Int32 blocknr);
        [System.Runtime.InteropServices.DllImport("mwrf32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "rf_read")]
        public static extern Int16 rf_read(Int32 icdev, Int32 blocknr, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray)] byte[] databuff);
        [System.Runtime.InteropServices.DllImport("mwrf32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "rf_read_hex")]
        public static extern Int16 rf_read_hex(Int32 icdev, Int32 blocknr, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray)] byte[] databuff);
        [System.Runtime.InteropServices.DllImport("mwrf32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "rf_write_hex")]
        public static extern Int16 rf_write_hex(Int32 icdev, int blocknr, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray)] byte[] databuff);
        [System.Runtime.InteropServices.DllImport("mwrf32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "rf_write")]
        public static extern Int16 rf_write(Int32 icdev, Int32 blocknr, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray)] byte[] databuff);
        [System.Runtime.InteropServices.DllImport("mwrf32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "rf_halt")]
        public static extern Int16 rf_halt(Int32 icdev);
        [System.Runtime.InteropServices.DllImport("mwrf32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "rf_changeb3")]
        public static extern Int16 rf_changeb3(Int32 icdev, Int32 sector, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray)] byte[] keya, Int32 B0, Int32 B1, Int32 B2, Int32 B3, Int32 Bk, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray)] byte[] keyb);
        
        /// <summary>
        /// Handlers get the new card text as the sender argument and null as the EventArgs, so they
        /// must cast sender to string rather than read e.
        /// </summary>
        public static event delValueChange OnValueChanged;
        public delegate void delValueChange(object sender, EventArgs e);
        /// <summary>
        /// Because the stored value starts empty, a reader with no card on it raises no event on
        /// the first polls.
        /// </summary>
        private static string cardInfo = "";
        public static string CardInfo
        {
            // The event fires before cardInfo is updated, so a handler that reads CardInfo still
            // sees the previous value. Handlers should use the sender argument instead. A card
            // left on the reader yields the same text each second and raises the event only once.
            set
            {
                if (value != cardInfo)
                {
                    WhenValueChange(value);
                }
                cardInfo = value;
            }
            get { return cardInfo; }
        }
        /// <summary>
        /// Does nothing, not even beep, when no handler is attached.
        /// </summary>
        public static void WhenValueChange(string val)
        {
            if (OnValueChanged != null)
            {
                // Beeps only for a non-empty value. Card removal, which sets CardInfo to "", still
                // notifies handlers, but silently.
                if(!val.Equals("")) rf_beep(icdev, 25);
                OnValueChanged(val, null);
            }
        }
        /// <summary>
        /// Gates both a second start in init and the polling loop, which ends after its current
        /// pass once CloseConnection clears it.
        /// </summary>
        private static bool launch = false;
        /// <summary>
        /// Device handle from rf_usbinit, shared by every call to the reader. Values of 0 or less
        /// mean no usable device, and the other methods skip the reader calls then.
        /// </summary>
        private static int icdev;

        public static void init(Action action)
        {
            try
            {
                // rf_usbinit runs on every call, even when polling is already running, and icdev
                // takes the new result. A result of 0 or less is treated as failure.
                icdev = rf_usbinit();
                // A failed open, or a call made while polling already runs, returns here before
                // action runs and before a second loop starts.
                if (launch || icdev <= 0) return;
                launch = true;
                // The callback runs synchronously, only after a successful open and before the
                // first poll, so it can set up state the handlers need.
                action();
                var factory = new System.Threading.Tasks.TaskFactory();
                // Each poll's exceptions are logged and swallowed, so one failed read does not
                // stop the loop. Only launch going false ends it.
                factory.StartNew(() =>
                {
                    while (launch)
                    {
                        try
                        {
                            ReadCardInfo();
                        }
                        catch (Exception ex)
                        {
                            Log.WriterNormalLog(ex.Message);
                        }
                        // Sets the poll interval. With one second between reads, a card must stay
                        // on the reader about a second to be seen.
                        System.Threading.Thread.Sleep(1000);
                    }
                });
            }
            catch (Exception ex)
            {
                Log.WriterNormalLog(ex.Message);
            }
        }

        /// <summary>
        /// Can run from the UI side or from the polling thread through ReadCardInfo. After it runs,
        /// subscribers must attach again, and init must be called again to restart polling.
        /// </summary>
        public static void CloseConnection()
        {
            launch = false;
            if (OnValueChanged != null)
            {
                Delegate[] ds = OnValueChanged.GetInvocationList();
                for (int i = 0; i < ds.Length; i++)
                {
                    // Removes each handler from the invocation list one by one. Setting the field
                    // to null afterwards also covers any handler the loop could not remove.
                    OnValueChanged -= ds[i] as delValueChange;
                }
                OnValueChanged = null;
            }
            // rf_exit is called only for a handle that rf_usbinit reported as valid.
            if (icdev > 0)
                rf_exit(icdev);
        }
        /// <summary>
        /// Runs one detect-convert-publish cycle. A status of 0 publishes the card text. Any other
        /// status publishes "". A negative status also shuts the reader down, so a reader error
        /// stops polling for good.
        /// </summary>
        public static void ReadCardInfo()
        {
            // rf_card fills this buffer with the serial, and only its first 4 bytes are passed to
            // hex_a below.
            byte[] buffer = new byte[5];
            // Starting at -1 means that when icdev is not valid, the failure branch runs and
            // CloseConnection is reached. For example, this happens after a later init call stores
            // a failed handle while the loop is still running.
            Int32 intOP = -1;//返回当前操作命令状态，零表示成功，非零表示失败
            if (icdev > 0) intOP = ReadCard.rf_card(icdev, 1, buffer);//卡的探测命令
            if (intOP == 0)
            {
                // The 8-byte output receives the text hex_a produces from the 4 serial bytes.
                // GetString then turns all 8 bytes into the card string.
                byte[] arrHex2Asc = new byte[8];//存储卡号转换为ASCII码字符
                //将读取的卡序列号转化为字符显示
                ReadCard.hex_a(buffer, arrHex2Asc, 4);
                // The card is halted before CardInfo is set, so handlers run only after the reader
                // is done with it.
                ReadCard.rf_halt(icdev);          //卡置休眠状态
                CardInfo = System.Text.Encoding.ASCII.GetString(arrHex2Asc);

            }
            else
            {
                // Covers both "no card present" (positive status) and reader errors (negative
                // status). Either way, a card that was shown before produces one change event with
                // an empty value.
                CardInfo = "";
            }
            // A positive nonzero status, such as no card in range, leaves polling running. Only a
            // negative status closes the device and detaches the handlers.
            if (intOP < 0)
            {
                CloseConnection();
            }
        }
    }
}
