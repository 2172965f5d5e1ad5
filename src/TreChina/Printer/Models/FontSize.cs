/*
 * Point sizes for printed text; Normal and SIZE12 share the value 12.
 */
namespace TreChina.Printer.Models
{
    /// <summary>
    /// 打印字号，值为磅值
    /// </summary>
    public enum FontSize
    {
        SIZE8 = 8,
        Font10 = 10,
        Normal = 12,
        SIZE12 = 12
    }
}
