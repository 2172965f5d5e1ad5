/*
 * Builds the two printer kinds: a label printer of a given width and height in millimetres, and a
 * 70 mm roll-paper notice printer.
 */
namespace PrintCore
{
    public class PrinterFactory
    {
        /// <summary>
        /// 标签打印机，width x height 毫米的一张标签
        /// </summary>
        public static Printer GetPrinter(string printerName, double width, double height)
        {
            return new Printer(printerName, width, height);
        }

        /// <summary>
        /// 70毫米提示小票打印机
        /// </summary>
        public static Printer_70 GetPrinter_70(string printerName)
        {
            return new Printer_70(printerName);
        }
    }
}
