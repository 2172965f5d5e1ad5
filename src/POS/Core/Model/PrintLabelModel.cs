/*
 * Holds label printing settings and the goods lines to print. The defaults describe a 60 by 60
 * landscape label with a 170 by 60 text image and normal font. setModel_40 switches the same
 * object to a 40 by 30 portrait layout.
 */
using System.Collections.Generic;
using TreChina.Printer.Models;

namespace POS.Core.Model
{
    public class PrintLabelModel
    {
        public string printname { get; set; }

        public double Width { get; set; } = 60;
        public double Height { get; set; } = 60;
        /// <summary>
        /// 横跨
        /// </summary>
        public bool Landscape { get; set; } = true;

        public float Offset { get; set; }= 0.09f;
        /// <summary>
        /// 能容纳;6个字符
        /// </summary>
        public int Image_Width { get; set; }= 170;
        /// <summary>
        /// 能容纳;1行文字
        /// </summary>
        public int Image_Height { get; set; } = 60;
        /// <summary>
        /// 60x60
        /// </summary>
        public FontSize DefaultSize { get; internal set; } = FontSize.Normal;
        /// <summary>
        /// 40x30
        /// </summary>
        internal void setModel_40()
        {
            // Overwrites every layout field, so any custom sizes set before this call are lost;
            // printname and items stay untouched, and Image_Width stays 170.
            this.Landscape = false;

            this.Width = 40;
            this.Height = 30;
            this.Image_Width = 170;
            this.Image_Height = 55;
            this.DefaultSize = FontSize.Font10;
            this.Offset = 0f;
        }

        public List<PrintLabelItem> items { get; set; }
    }

    /// <summary>
    /// Price and dates are kept as strings, so no number or date formatting happens in this model.
    /// </summary>
    public class PrintLabelItem
    {
        public string name { get; set; }
        public string code { get; set; }

        public string sale_price { get; set; }

        public string commodityDate { get; set; }
        public string commodityEndDate { get; set; }
    }
}
