/*
 * Prints a short notice ticket on 70 mm roll paper: a centred title when one is present, then each
 * line left-aligned in its own row. The page is sized to its content and printed once per copy.
 */
using System.Drawing;
using Newtonsoft.Json.Linq;
using TreChina.Printer.Models;

namespace PrintCore
{
    /// <summary>
    /// 70毫米提示小票：{ "title": "...", "lines": ["...", ...], "copies": 1 }
    /// </summary>
    public class Printer_70 : Printer
    {
        /// <summary>
        /// Height 0 selects roll paper, so the page grows with what is printed.
        /// </summary>
        public Printer_70(string printerName) : base(printerName, 70, 0)
        {
        }

        public void Print(JToken ticket)
        {
            string title = (string)ticket["title"];
            if (!string.IsNullOrEmpty(title))
            {
                PrintText(title, FontSize.SIZE12, StringAlignment.Center, 1, 0);
                NewRow();
            }
            foreach (JToken line in ticket["lines"] ?? new JArray())
            {
                PrintText((string)line, FontSize.Font10, StringAlignment.Near, 1, 0);
                NewRow();
            }
            int copies = (int?)ticket["copies"] ?? 1;
            for (int i = 0; i < copies; i++)
            {
                Finish();
            }
        }
    }
}
