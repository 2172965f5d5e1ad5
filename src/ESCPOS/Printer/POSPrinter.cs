/*
 * Collects raw ESC/POS bytes in an in-memory buffer and sends them to a named Windows printer as
 * one RAW spool job through winspool. OpenDrawer only appends the drawer-kick bytes, and nothing
 * reaches the printer until PrintDocument runs. PrintDocument opens the printer, starts a document
 * and a page, writes the whole buffer, then ends the page and the document. The buffer is cleared
 * only after every one of those steps succeeds, so a failed job keeps its bytes for another call.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ESCPOS.Printer
{
    /// <summary>
    /// ESC/POS 小票机：指令先入队，PrintDocument 作为一个 RAW 作业经 winspool 发给打印机
    /// </summary>
    public class POSPrinter
    {
        private readonly string printerName;
        /// <summary>
        /// Pending command bytes in the order they were queued; PrintDocument sends them all as a
        /// single write.
        /// </summary>
        private readonly List<byte> buffer = new List<byte>();

        public POSPrinter(string printerName)
        {
            this.printerName = printerName;
        }

        /// <summary>
        /// 钱箱弹开指令 ESC p 0 25 250
        /// </summary>
        public void OpenDrawer()
        {
            // Appends only; the drawer opens when PrintDocument next sends the buffer.
            buffer.AddRange(new byte[] { 0x1B, 0x70, 0x00, 0x19, 0xFA });
        }

        public void PrintDocument()
        {
            IntPtr hPrinter;
            if (!OpenPrinter(printerName, out hPrinter, IntPtr.Zero))
            {
                throw new Exception("打印机不存在：" + printerName);
            }
            try
            {
                DOC_INFO_1 di = new DOC_INFO_1();
                di.pDocName = "ESCPOS";
                di.pDatatype = "RAW";
                byte[] bytes = buffer.ToArray();
                int written;
                // The chain stops at the first call that returns false. A short write, where
                // written is less than bytes.Length, counts as a failure too, so the buffer is not
                // cleared.
                if (!StartDocPrinter(hPrinter, 1, di) || !StartPagePrinter(hPrinter)
                    || !WritePrinter(hPrinter, bytes, bytes.Length, out written) || written != bytes.Length
                    || !EndPagePrinter(hPrinter) || !EndDocPrinter(hPrinter))
                {
                    throw new Exception("打印失败：" + printerName);
                }
                buffer.Clear();
            }
            finally
            {
                // Runs whether the job succeeded or threw, so the handle from OpenPrinter is
                // released on both paths.
                ClosePrinter(hPrinter);
            }
        }

        /// <summary>
        /// Marshalled field by field in declaration order with ANSI strings, to match the level-1
        /// document info that StartDocPrinterA takes, so the field order must stay as it is.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class DOC_INFO_1
        {
            public string pDocName;
            public string pOutputFile;
            public string pDatatype;
        }

        /// <summary>
        /// The A entry points are paired with CharSet.Ansi, so the printer name and document
        /// strings are passed as ANSI bytes.
        /// </summary>
        [DllImport("winspool.drv", EntryPoint = "OpenPrinterA", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        private static extern bool OpenPrinter(string pPrinterName, out IntPtr phPrinter, IntPtr pDefault);

        [DllImport("winspool.drv", EntryPoint = "StartDocPrinterA", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        private static extern bool StartDocPrinter(IntPtr hPrinter, int level, [In] DOC_INFO_1 di);

        [DllImport("winspool.drv", ExactSpelling = true, SetLastError = true)]
        private static extern bool StartPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", ExactSpelling = true, SetLastError = true)]
        private static extern bool WritePrinter(IntPtr hPrinter, byte[] pBytes, int dwCount, out int dwWritten);

        [DllImport("winspool.drv", ExactSpelling = true, SetLastError = true)]
        private static extern bool EndPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", ExactSpelling = true, SetLastError = true)]
        private static extern bool EndDocPrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", ExactSpelling = true, SetLastError = true)]
        private static extern bool ClosePrinter(IntPtr hPrinter);
    }
}
