// Stands in for M2Mqtt's uPLibrary.Networking.M2Mqtt.Messages (not served for net48): the constants and
// event arguments that lanrilin's MqttCore uses.
using System;

namespace uPLibrary.Networking.M2Mqtt.Messages
{
    public static class MqttMsgBase
    {
        public const byte QOS_LEVEL_AT_LEAST_ONCE = 0x01;
    }

    public static class MqttMsgConnack
    {
        public const byte CONN_ACCEPTED = 0x00;
    }

    /// <summary>
    /// Only Topic and Message here; M2Mqtt's class also carries DupFlag, QosLevel and Retain.
    /// </summary>
    public class MqttMsgPublishEventArgs : EventArgs
    {
        public MqttMsgPublishEventArgs(string topic, byte[] message)
        {
            Topic = topic;
            Message = message;
        }

        public string Topic { get; }

        public byte[] Message { get; }
    }

    public class MqttMsgSubscribedEventArgs : EventArgs
    {
        public MqttMsgSubscribedEventArgs(ushort messageId)
        {
            MessageId = messageId;
        }

        public ushort MessageId { get; }
    }

    public class MqttMsgUnsubscribedEventArgs : EventArgs
    {
        public MqttMsgUnsubscribedEventArgs(ushort messageId)
        {
            MessageId = messageId;
        }

        public ushort MessageId { get; }
    }
}
