using System;
using System.Collections.Generic;
using POS.Core.Model;
using Newtonsoft.Json;

namespace lanrilin.Controls
{
    /// <summary>
    /// 发送的消息体
    /// </summary>
    /// <typeparam name="TPayLoad"></typeparam>
    public class MqttMessage<TPayLoad>:MqttMessage where TPayLoad:new()
    {
        /// <summary>
        /// Written to JSON as "data".
        /// </summary>
        [JsonProperty("data")]
        public TPayLoad Payload { get; set; }
        /// <summary>
        /// The new() constraint lets Payload always start as an empty object instead of null. Only
        /// generic messages get this default Version.
        /// </summary>
        public MqttMessage()
        {
            Payload = new TPayLoad();
            Version = "0.0.2";
        }
    }

    /// <summary>
    /// JSON keys come from the JsonProperty names, so renaming a property does not change the wire
    /// format.
    /// </summary>
    public class MqttMessage
    {
        /// <summary>
        /// bizId
        /// </summary>
        [JsonProperty("bizId")]
        public int BizID { get; set; }
        /// <summary>
        /// bizName
        /// </summary>
        [JsonProperty("bizName")]
        public string BizName { get; set; }
        /// <summary>
        /// command
        /// </summary>
        [JsonProperty("command")]
        public string Command { get; set; }
        /// <summary>
        /// diId
        /// </summary>
        [JsonProperty("id")]
        public int ID { get; set; }
        /// <summary>
        /// remote
        /// </summary>
        [JsonProperty("remote")]
        public int Remote { get; set; }
        /// <summary>
        /// timeStamp
        /// </summary>
        [JsonProperty("timestamp")]
        public long Timestamp { get; set; }
        /// <summary>
        /// traceId
        /// </summary>
        [JsonProperty("traceId")]
        public string TraceId { get; set; }
        /// <summary>
        /// type
        /// </summary>
        [JsonProperty("type")]
        public int Type { get; set; }
        /// <summary>
        /// uuid
        /// </summary>
        [JsonProperty("uuid")]
        public string Uuid { get; set; }
        /// <summary>
        /// version
        /// </summary>
        [JsonProperty("version")]
        public string Version { get; set; }
        /// <summary>
        /// Without JsonProperty this is serialized under its own name, "Content".
        /// </summary>
        public string Content { get; set; }
        /// <summary>
        /// 下发任务的批次
        /// </summary>
        [JsonProperty("bizBatchId")]
        public int BizBatchId { get; set; }

    }


    /// <summary>
    /// 推送消息格式定义
    /// </summary>
    public class MqttReceivedMessage
    {
        /// <summary>
        /// 消息类型
        /// </summary>
        public MqttMessageType sendtype { get; set; }
        /// <summary>
        /// 消息体
        /// </summary>
        public Dictionary<string, object> data { get; set; }

        /// <summary>
        /// 文件路径
        /// </summary>
        public string filepath { get; set; }

        /// <summary>
        /// 订单编号
        /// </summary>
        public string orderno { get; set; }

        /// <summary>
        /// 消息内容
        /// </summary>
        public string msg { get; set; }
    }

}
