/*
 * Prints one label per item: its name, sale price, a barcode, then the production date and shelf
 * life. Each item gets its own printer from PrinterFactory, sized from the model, and is finished
 * separately. Blank rows stand in for missing fields so the remaining lines stay in the same
 * vertical positions.
 */
using POS.Core.Model;
using PrintCore;
using System;

namespace lanrilin.Controls
{
    class PrintHelper
    {
        /// <summary>
        /// 打印标签
        /// </summary>
        /// <param name="printdata"></param>
        public static void PrintLabel(PrintLabelModel printdata)
        {
            // Names are cut to this many characters, so a 25-character name prints as its first
            // 20.
            int ptMaxPerLine = 20;
            foreach (POS.Core.Model.PrintLabelItem item in printdata.items)
            {
                Printer pr = PrinterFactory.GetPrinter(printdata.printname, printdata.Width, printdata.Height);
                pr.setLandscape(printdata.Landscape);
                // Landscape labels start with one extra blank row.
                if (printdata.Landscape) pr.NewRow();
                if (string.IsNullOrEmpty(item.name))
                {
                    pr.NewRow();
                }
                else
                {
                    string tempName = item.name;
                    if (tempName.Length > ptMaxPerLine)
                        tempName = tempName.Substring(0, ptMaxPerLine);
                    pr.PrintText(tempName, printdata.DefaultSize, System.Drawing.StringAlignment.Near, 1, printdata.Offset);
                    // When the name fits on one row, an extra blank row is added so one-row and
                    // two-row names take the same height.
                    if (pr.ContentRowNum(tempName, TreChina.Printer.Models.FontSize.SIZE12, System.Drawing.StringAlignment.Near, 1, printdata.Offset) == 1)
                        pr.NewRow();
                }
                pr.NewRow();
                if (!string.IsNullOrEmpty(item.sale_price))
                {
                    pr.PrintText("商品售价：￥" + item.sale_price, printdata.DefaultSize, System.Drawing.StringAlignment.Near, 1, printdata.Offset);
                }

                pr.NewRow();
                System.Drawing.Bitmap image = null;
                if (!string.IsNullOrEmpty(item.code))
                {
                    try
                    {
                        // If Generate2 throws, the error is logged and CODE_128 is tried
                        // explicitly. An exception from that fallback escapes, and the remaining
                        // items are not printed.
                        image = BarcodeHelper.Generate2(item.code, printdata.Image_Width, printdata.Image_Height);
                    }
                    catch (Exception ex)
                    {
                        Log.WriterExceptionLog(ex.Message);
                        image = BarcodeHelper.Generate2_Format(item.code, printdata.Image_Width, printdata.Image_Height, ZXing.BarcodeFormat.CODE_128);
                    }
                    pr.PrintImage(image, System.Drawing.StringAlignment.Center);
                }
                else
                {
                    // Two blank rows keep the space the barcode would take.
                    pr.NewRow();
                    pr.NewRow();
                }
                pr.NewRow();
                if (!string.IsNullOrEmpty(item.commodityDate) && !string.IsNullOrEmpty(item.commodityEndDate))
                {
                    // With both values present they share one line. Otherwise each is printed on
                    // its own, and a line of spaces holds the place of a missing production date.
                    pr.PrintText("生产日期：" + item.commodityDate + "  保质期：" + item.commodityEndDate + "天", TreChina.Printer.Models.FontSize.SIZE8, System.Drawing.StringAlignment.Near, 1, printdata.Offset);
                }
                else
                {
                    if (!string.IsNullOrEmpty(item.commodityDate))
                        pr.PrintText("生产日期：" + item.commodityDate, TreChina.Printer.Models.FontSize.SIZE8, System.Drawing.StringAlignment.Near, 1, printdata.Offset);
                    else
                        pr.PrintText("                    ", TreChina.Printer.Models.FontSize.SIZE8, System.Drawing.StringAlignment.Near, 1, printdata.Offset);
                    if (!string.IsNullOrEmpty(item.commodityEndDate))
                        pr.PrintText("保质期：" + item.commodityEndDate + "天", TreChina.Printer.Models.FontSize.SIZE8, System.Drawing.StringAlignment.Near, 1, printdata.Offset);
                }
                pr.NewRow();
                pr.Finish();
                // The bitmap is disposed only after Finish.
                if (image != null) image.Dispose();
            }
        }
    }
}
