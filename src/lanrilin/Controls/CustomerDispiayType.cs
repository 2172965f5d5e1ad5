/*
 * Command kinds for the customer display, numbered zero to four.
 */
namespace lanrilin.Controls
{
    /// <summary>
    /// 客显发送命令类型
    /// </summary>
    public enum CustomerDispiayType
    {
        Clear = 0,
        Price = 1,
        Total = 2,
        Recive = 3,
        Change = 4
    }
}
