/*
 * Message kinds numbered 0 to 5, covering uploads, downloads, pop-up messages and SQL execution.
 */
using lanrilin.Files;

namespace lanrilin.Controls
{
    /// <summary>
    /// 消息类型
    /// </summary>
    public enum MqttMessageType
    {
        UploadLog = 0,
        UploadData = 1,
        UploadFile = 2,
        DownloadFile = 3,
        PopMsg = 4,
        ExecSql = 5,
    }
}
