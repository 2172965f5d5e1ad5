/*
 * Turns a receipt described in JSON into a roll-paper Printer layout and prints it. Sections go
 * top-down in a fixed order: the optional logo, the title, free lines, a four-column item table
 * with a header row, name/value totals, the remark, and the optional QR code. Each section ends
 * with NewRow so that it starts a new row. The page is laid out once, and Finish is then called
 * once per copy, each as a separate print job.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using POS.Core.Properties;
using TreChina.Printer.Models;

namespace PrintCore
{
    /// <summary>
    /// 销售小票
    /// </summary>
    public class PrinterNomalFactory
    {
        /// <summary>
        /// json: { "printname", "width" (mm, 58), "copies" (1), "logAndCode" (["logo", "qrcode"]),
        /// "title", "lines": [...], "items": [{ "name", "qty", "price", "amt" }],
        /// "totals": [{ "name", "value" }], "remark" }. The logo and QR code are logoDir's
        /// logo.png and qrcode.png, or the built-in ones while none is saved.
        /// </summary>
        public static void PrintCommon(object json, string logoDir)
        {
            // A JToken is used as it is, a string is parsed as JSON, and any other object is
            // converted with JToken.FromObject.
            JToken data = json as JToken ?? (json is string ? JToken.Parse((string)json) : JToken.FromObject(json));
            JToken images = data["logAndCode"] ?? new JArray();
            // Height 0 makes the page as tall as its content. When "width" is missing or null the
            // cast gives null and the paper is 58 mm wide.
            Printer pr = new Printer((string)data["printname"], (double?)data["width"] ?? 58, 0);
            if (images.Values<string>().Contains("logo"))
            {
                pr.PrintImage(GetImage(logoDir, "logo", Resources.logo), StringAlignment.Center);
                pr.NewRow();
            }
            string title = (string)data["title"];
            if (!string.IsNullOrEmpty(title))
            {
                pr.PrintText(title, FontSize.SIZE12, StringAlignment.Center, 1, 0);
                pr.NewRow();
            }
            foreach (JToken line in data["lines"] ?? new JArray())
            {
                pr.PrintText((string)line, FontSize.Font10, StringAlignment.Near, 1, 0);
                pr.NewRow();
            }
            JToken items = data["items"] ?? new JArray();
            // The header row is printed only when at least one item exists, so an empty or missing
            // "items" prints no table.
            if (items.HasValues)
            {
                PrintItem(pr, "品名", "数量", "单价", "金额");
                foreach (JToken item in items)
                {
                    PrintItem(pr, (string)item["name"], (string)item["qty"], (string)item["price"], (string)item["amt"]);
                }
            }
            foreach (JToken total in data["totals"] ?? new JArray())
            {
                pr.PrintText((string)total["name"], FontSize.Font10, StringAlignment.Near, 1, 0);
                // Both texts span the full width in the same row, one aligned near and one aligned
                // far, so name and value sit at opposite edges. The row is as tall as the taller
                // of the two wrapped texts.
                pr.PrintText((string)total["value"], FontSize.Font10, StringAlignment.Far, 1, 0);
                pr.NewRow();
            }
            string remark = (string)data["remark"];
            if (!string.IsNullOrEmpty(remark))
            {
                pr.PrintText(remark, FontSize.Font10, StringAlignment.Center, 1, 0);
                pr.NewRow();
            }
            if (images.Values<string>().Contains("qrcode"))
            {
                pr.PrintImage(GetImage(logoDir, "qrcode", Resources.qrcode), StringAlignment.Center);
                pr.NewRow();
            }
            // A copies value of 0 or less prints nothing; each pass reprints the same recorded
            // layout.
            int copies = (int?)data["copies"] ?? 1;
            for (int i = 0; i < copies; i++)
            {
                pr.Finish();
            }
        }

        private static void PrintItem(Printer pr, string name, string qty, string price, string amt)
        {
            // Columns are fractions of the page width: name 0–0.4, quantity 0.4–0.55, price
            // 0.55–0.75, amount 0.75–1.0. On 58 mm paper, about 164.4 pt wide, the name column is
            // about 65.8 pt.
            pr.PrintText(name, FontSize.Font10, StringAlignment.Near, 0.4f, 0);
            pr.PrintText(qty, FontSize.Font10, StringAlignment.Far, 0.15f, 0.4f);
            pr.PrintText(price, FontSize.Font10, StringAlignment.Far, 0.2f, 0.55f);
            pr.PrintText(amt, FontSize.Font10, StringAlignment.Far, 0.25f, 0.75f);
            pr.NewRow();
        }

        /// <summary>
        /// &lt;name&gt;.png saved in logoDir (Notify.saveImage), else the built-in image.
        /// </summary>
        private static Bitmap GetImage(string logoDir, string name, Bitmap builtIn)
        {
            // Relative to the program directory. If logoDir is absolute, Path.Combine uses it and
            // drops the base directory.
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, logoDir, name + ".png");
            if (!File.Exists(path))
            {
                return builtIn;
            }
            // The bytes are read into memory first so the file is not held open; the stream stays
            // with the bitmap, which GDI+ needs for the image's lifetime.
            return new Bitmap(new MemoryStream(File.ReadAllBytes(path)));
        }
    }
}
