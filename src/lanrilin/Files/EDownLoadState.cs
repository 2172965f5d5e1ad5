/*
 * Download outcomes: zero means success, negative values mean cancelled or failed.
 */
using CefSharp;
using System.Windows.Forms;

namespace lanrilin.Files
{
    /// <summary>
    /// 下载文件状态
    /// </summary>
    public enum EDownLoadState
    {
        Success = 0,
        Cancel=-1,
        Failed=-2
    }
}
