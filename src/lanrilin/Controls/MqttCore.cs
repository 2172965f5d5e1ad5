/*
 * Keeps one MQTT connection open for the application, hands each received payload as UTF-8 text to
 * a callback, and publishes reports. Subscribe must run first: it fills in the broker URL, the
 * client id (from GetMac), the credentials and the command topic, then calls NewConnect.
 * NewConnect builds a fresh MqttClient, wires its events and calls Connect, which does the
 * handshake and subscribes. NewConnect also starts a background loop that calls it again whenever
 * IsConnected is false, until Dispose sets isDisposed. The client, isconnected and isDisposed
 * fields are shared between callers, that loop and the library's event callbacks.
 */
using helper;
using System;
using System.Threading.Tasks;
using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Messages;

namespace lanrilin.Controls
{
    public class MqttCore : IDisposable
    {
        public delegate void ConnectedDelegate();

        public delegate void PublishReceivedDelegate(MqttMessage message);

        Action<string> ReceivedMessage;
        Task task = null;
        bool isDisposed = false;
        bool isconnected;
        static MqttCore _instance;
        /// <summary>
        /// Created on first access; the constructor is public as well.
        /// </summary>
        public static MqttCore Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new MqttCore();
                    Log.WriterNormalLog("MQTTCore-初始化物联网MQTT");
                }
                return _instance;
            }
        }

        private MqttClient client;
        private string[] topics;

        public MqttCore()
        {
            Log.WriterNormalLog("MQTTCore-监听系统网络状态");
            // The task is only created here; NewConnect starts it in its finally block on the
            // first call.
            task = new Task(WaiteConnect);
            Log.WriterNormalLog("MQTTCore-重连线程初始化完毕");
        }

        private void WaiteConnect()
        {
            while (!isDisposed)
            {
                // The loop sleeps ten minutes before each check, so the first retry comes at least
                // ten minutes after start. Dispose takes effect only when the current sleep ends.
                System.Threading.Thread.Sleep(10 * 60 * 1000);
                if (!IsConnected && !isDisposed)
                {
                    NewConnect();
                }
            }
            return;
        }

        /// <summary>
        /// Only drops the connection; reconnecting is left to the WaiteConnect loop. Dispose
        /// removes this handler and the next one from NetworkChange.
        /// </summary>
        private void NetworkChangeNetworkAddressChanged(object sender, EventArgs e)
        {
            //网络链接发生变化后调用
            if (!NetworkConnection.IsConnected)
            {
                Disconnect();
            }
        }

        private void NetworkChangeNetworkAvailabilityChanged(object sender, System.Net.NetworkInformation.NetworkAvailabilityEventArgs e)
        {
            if (e.IsAvailable)
            {
                if (!NetworkConnection.IsConnected)
                {
                    Disconnect();
                }
            }
            else
            {
                Disconnect();
            }
        }

        bool IsConnected
        {
            get
            {
                // All three must hold: a client exists, the library reports it connected and
                // running, and Connect succeeded. ClientConnectionClosed clears that last flag.
                return ((client != null) && (client.IsConnected && client.IsRunning) && isconnected);
            }
        }

        /// <summary>
        /// MQTT连接地址
        /// </summary>
        string TopicUrl { get; set; }

        /// <summary>
        /// MQTT ClientID
        /// </summary>
        string ClientId { get; set; }

        /// <summary>
        /// MQTT 用户名
        /// </summary>
        string Topic_user_name { get; set; }

        /// <summary>
        /// MQTT 密码
        /// </summary>
        string Topic_password { get; set; }

        /// <summary>
        /// 主题  接收消息指令
        /// </summary>
        string Topic_sub_command { get; set; }

        /// <summary>
        /// 主题  发布消息指令
        /// </summary>
        string Topic_report_command { get; set; }

        public event ConnectedDelegate Connected;

        /// <summary>
        /// 连接
        /// </summary>
        bool Connect()
        {
            try
            {
                // Uses a clean session and a 60-second keep-alive. Any reply other than
                // CONN_ACCEPTED returns false without subscribing.
                if (client.Connect(ClientId, Topic_user_name, Topic_password, true, 60) != MqttMsgConnack.CONN_ACCEPTED)
                {
                    Log.WriterNormalLog("MQTTCore-未能连接到MQTT");
                    return false;
                }

                // Kept in a field so Unsubscribe and Dispose remove the same topic list.
                topics = new string[] { Topic_sub_command };
                client.Subscribe(topics, new byte[] { MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE });
                Log.WriterNormalLog("MQTTCore-设备连接物联网成功");
                isconnected = true;
                Connected?.Invoke();
            }
            catch (Exception ex)
            {
                isconnected = false;
                // Exceptions raised during or after Dispose return false without being logged.
                if (isDisposed)
                {
                    return false;
                }

                Log.WriterNormalLog("MQTTCore-连接物联网失败:" + ex.Message.ToString());
                return false;
            }
            return true;
        }

        public void Subscribe(Action<string> receivedMessage)
        {
            ReceivedMessage = receivedMessage;
            TopicUrl = App.Config.TopicUrl;
            // GetMac returns an empty string when no PCI Ethernet adapter is found, and that empty
            // value becomes the client id.
            ClientId = NetworkConnection.GetMac();
            Topic_user_name = "YOUR_MQTT_USERNAME";
            Topic_password = "YOUR_MQTT_PASSWORD";
            Topic_sub_command = UserHelper.userinfo.Sysuid;
            Log.WriterNormalLog("MQTTCore-开始新的连接");
            NewConnect();
            Log.WriterNormalLog("MQTTCore-连接执行完毕");
        }

        public void Unsubscribe()
        {
            if (client != null)
            {
                client.Unsubscribe(topics);
            }
        }

        public void Disconnect()
        {
                try
                {
                    if (client != null)
                    {
                        client.Disconnect();
                    }
                }
                catch (Exception ex)
                {
                    Log.WriterExceptionLog("Disconnect发生异常:" + ex.Message);
                }
        }

        void NewConnect()
        {
            try
            {
                // With a blank URL no client is built, but the finally block still starts the
                // loop.
                if (!string.IsNullOrWhiteSpace(TopicUrl))
                {
                    if (client != null)
                    {
                        // Handlers are detached before the old client is dropped, so its late
                        // events no longer reach this instance.
                        client.MqttMsgPublishReceived -= ClientMqttMsgPublishReceived;
                        client.MqttMsgUnsubscribed -= ClientMqttMsgUnsubscribed;
                        client.MqttMsgSubscribed -= ClientMqttMsgSubscribed;
                        client.ConnectionClosed -= ClientConnectionClosed;

                        Disconnect();
                        isconnected = false;
                        client = null;
                    }
                    if (TopicUrl.StartsWith("ssl:"))
                    {
                        Uri uri = new Uri(TopicUrl);
                        client = new MqttClient(uri.Host, uri.Port, true, null, null, MqttSslProtocols.TLSv1_2);
                    }
                    else
                    {
                        client = new MqttClient(TopicUrl);
                    }

                    client.MqttMsgPublishReceived += ClientMqttMsgPublishReceived;
                    client.MqttMsgUnsubscribed += ClientMqttMsgUnsubscribed;
                    client.MqttMsgSubscribed += ClientMqttMsgSubscribed;
                    client.ConnectionClosed += ClientConnectionClosed;
                    Connect();
                }
            }
            catch (Exception ex)
            {
                Log.WriterExceptionLog("Reconnect:" + ex.Message);
            }
            finally
            {
                // Starts the reconnect loop on the first call. Calls made from inside the loop see
                // Running and skip this.
                if (task.Status != TaskStatus.Running)
                {
                    task.Start();
                }
            }
        }

        private void ClientConnectionClosed(object sender, EventArgs e)
        {
            // Only clears the flag and logs; the next reconnect comes from WaiteConnect.
            isconnected = false;
            if (!isDisposed)
            {
                Log.WriterNormalLog("MQTT连接中断,尝试重连");
                if (!NetworkConnection.IsConnected)
                {
                    Log.WriterNormalLog("链接中断--没有网络");
                }
            }
            else
            {
                Log.WriterNormalLog("MQTT连接中断, 程序已经退出,不进行重连");
            }
        }

        private void ClientMqttMsgPublishReceived(object sender, MqttMsgPublishEventArgs e)
        {
            string message = System.Text.Encoding.UTF8.GetString(e.Message);
            Log.WriterNormalLog("Received = " + message + " on topic =" + e.Topic);
            ReceivedMessage(message);
        }

        /// <summary>
        /// 发送物联网消息
        /// </summary>
        /// <param name="message"></param>
        public void Publish(string message)
        {
            if (client !=null)
            {
                byte[] payload = System.Text.Encoding.UTF8.GetBytes(message);
                // Sent with QoS 1 and not retained; nothing is sent while client is null.
                client.Publish(Topic_report_command, payload, MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, false);
            }
        }

        private void ClientMqttMsgUnsubscribed(object sender, MqttMsgUnsubscribedEventArgs e)
        {
            Log.WriterNormalLog("Unsubscribed for id = " + e.MessageId);
        }

        private void ClientMqttMsgSubscribed(object sender, MqttMsgSubscribedEventArgs e)
        {
            Log.WriterNormalLog("Subscribed for id = " + e.MessageId);
        }

        public void Dispose()
        {
            // Set first so the loop stops after its sleep, and so ClientConnectionClosed and
            // Connect treat later disconnects as shutdown.
            isDisposed = true;
            System.Net.NetworkInformation.NetworkChange.NetworkAvailabilityChanged -= NetworkChangeNetworkAvailabilityChanged;
            System.Net.NetworkInformation.NetworkChange.NetworkAddressChanged -= NetworkChangeNetworkAddressChanged;
            if (client != null)
            {
                try
                {
                    client.MqttMsgPublishReceived -= ClientMqttMsgPublishReceived;
                    client.MqttMsgUnsubscribed -= ClientMqttMsgUnsubscribed;
                    client.ConnectionClosed -= ClientConnectionClosed;
                    client.MqttMsgSubscribed -= ClientMqttMsgSubscribed;
                    // If any step here throws, the exception is logged and client is not set to
                    // null.
                    client.Unsubscribe(topics);
                    client.Disconnect();
                    client = null;
                }
                catch (Exception ex)
                {
                    Log.WriterExceptionLog(ex.Message);
                }
            }
        }
    }
}
