using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using TreChina.Printer.Models;

namespace PrintCore
{
    /// <summary>
    /// Lays rows top-down on one page of width x height millimetres and prints it as one job.
    /// Texts and images printed before NewRow share the row, which is as tall as the tallest of
    /// them; NewRow on an empty row leaves one blank line of FontSize.Normal.
    /// The layout is in points: the page is drawn with PageUnit Point and fonts are sized in world
    /// units, so text measured on a bitmap prints at the measured size (also under Mono, whose
    /// printing draws fonts sized in points a third larger than it measures them).
    /// </summary>
    public class Printer
    {
        private const string FontName = "SimSun";

        private readonly PrinterSettings settings = new PrinterSettings();
        private readonly float width;
        /// <summary>
        /// 0: roll paper, the page is as tall as what is printed.
        /// </summary>
        private readonly float height;
        private bool landscape;
        private readonly List<Action<Graphics>> draws = new List<Action<Graphics>>();
        private readonly Graphics measure = Graphics.FromImage(new Bitmap(1, 1));
        private float top;
        private float rowHeight;

        public Printer(string printerName, double width, double height)
        {
            // Mono's PrinterSettings throws NullReferenceException for a printer it doesn't know.
            if (!PrinterSettings.InstalledPrinters.Cast<string>().Contains(printerName))
            {
                throw new Exception("打印机不存在：" + printerName);
            }
            settings.PrinterName = printerName;
            this.width = (float)(width / 25.4 * 72);
            this.height = (float)(height / 25.4 * 72);
        }

        /// <summary>
        /// Width of the printed area: a landscape label is turned a quarter.
        /// </summary>
        private float PageWidth
        {
            get { return landscape ? height : width; }
        }

        public void setLandscape(bool landscape)
        {
            this.landscape = landscape;
        }

        public void NewRow()
        {
            if (rowHeight == 0)
            {
                rowHeight = measure.MeasureString(" ", GetFont(FontSize.Normal)).Height;
            }
            top += rowHeight;
            rowHeight = 0;
        }

        /// <summary>
        /// Prints text in the current row, in the column that starts at offset x page width and is
        /// width x page width wide (cut at the page's edge), wrapped within it.
        /// </summary>
        public void PrintText(string text, FontSize size, StringAlignment alignment, float width, float offset)
        {
            Font font = GetFont(size);
            StringFormat format = new StringFormat();
            format.Alignment = alignment;
            RectangleF box = Column(width, offset);
            box.Y = top;
            box.Height = measure.MeasureString(text, font, box.Size, format).Height;
            draws.Add(g => g.DrawString(text, font, Brushes.Black, box, format));
            rowHeight = Math.Max(rowHeight, box.Height);
        }

        /// <summary>
        /// Rows the text takes when printed by PrintText with the same arguments.
        /// </summary>
        public int ContentRowNum(string text, FontSize size, StringAlignment alignment, float width, float offset)
        {
            StringFormat format = new StringFormat();
            format.Alignment = alignment;
            int chars, lines;
            measure.MeasureString(text, GetFont(size), Column(width, offset).Size, format, out chars, out lines);
            return Math.Max(1, lines);
        }

        /// <summary>
        /// Prints the image in the current row at its own size (its resolution gives that; 96 dpi
        /// when it has none, as Mono's new bitmaps), scaled down to the page's width if wider.
        /// </summary>
        public void PrintImage(Bitmap image, StringAlignment alignment)
        {
            float w = image.Width * 72 / (image.HorizontalResolution > 0 ? image.HorizontalResolution : 96);
            float h = image.Height * 72 / (image.VerticalResolution > 0 ? image.VerticalResolution : 96);
            if (w > PageWidth)
            {
                h = h * PageWidth / w;
                w = PageWidth;
            }
            float x = alignment == StringAlignment.Near ? 0 : alignment == StringAlignment.Center ? (PageWidth - w) / 2 : PageWidth - w;
            RectangleF box = new RectangleF(x, top, w, h);
            draws.Add(g => g.DrawImage(image, box));
            rowHeight = Math.Max(rowHeight, h);
        }

        /// <summary>
        /// Prints the page as one job.
        /// </summary>
        public void Finish()
        {
            float pageHeight = height > 0 ? height : top + rowHeight;
            PrintDocument doc = new PrintDocument();
            doc.PrintController = new StandardPrintController();
            doc.PrinterSettings = settings;
            // PaperSize is in hundredths of an inch.
            doc.DefaultPageSettings.PaperSize = new PaperSize("Custom", (int)Math.Round(width / 0.72), (int)Math.Ceiling(pageHeight / 0.72));
            doc.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
            doc.DefaultPageSettings.Landscape = landscape;
            doc.PrintPage += (sender, e) =>
            {
                e.Graphics.PageUnit = GraphicsUnit.Point;
                foreach (Action<Graphics> draw in draws)
                {
                    draw(e.Graphics);
                }
                e.HasMorePages = false;
            };
            doc.Print();
        }

        /// <summary>
        /// The column: its left edge and width, and a height that holds any text measured in it.
        /// </summary>
        private RectangleF Column(float width, float offset)
        {
            float left = offset * PageWidth;
            return new RectangleF(left, 0, Math.Min(width * PageWidth, PageWidth - left), 10000);
        }

        private static Font GetFont(FontSize size)
        {
            return new Font(FontName, (int)size, GraphicsUnit.World);
        }
    }
}
