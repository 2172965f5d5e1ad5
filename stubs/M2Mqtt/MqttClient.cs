// Stands in for M2Mqtt's MqttClient (not served for net48): an MQTT 3.1.1 client over TCP, or over TLS
// through SslStream, with only the members lanrilin's MqttCore calls. Packets are read on one thread,
// events are raised in order on another, and a third sends PINGREQ every keep-alive period.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using uPLibrary.Networking.M2Mqtt.Messages;

namespace uPLibrary.Networking.M2Mqtt
{
    /// <summary>
    /// Only two values here; M2Mqtt's MqttSslProtocols also lists SSLv3, TLSv1_0 and TLSv1_1.
    /// </summary>
    public enum MqttSslProtocols
    {
        None,
        TLSv1_2
    }

    public class MqttClient
    {
        private readonly string host;
        private readonly int port;
        private readonly bool secure;
        private readonly X509Certificate caCert;
        private readonly X509Certificate clientCert;
        private readonly MqttSslProtocols sslProtocol;
        private readonly object writeLock = new object();
        private readonly BlockingCollection<Action> events = new BlockingCollection<Action>();
        private readonly ManualResetEvent closing = new ManualResetEvent(false);
        private TcpClient tcp;
        private Stream stream;
        private int lastId;
        private DateTime lastReceived;

        public event EventHandler<MqttMsgPublishEventArgs> MqttMsgPublishReceived;

        public event EventHandler<MqttMsgSubscribedEventArgs> MqttMsgSubscribed;

        public event EventHandler<MqttMsgUnsubscribedEventArgs> MqttMsgUnsubscribed;

        public event EventHandler ConnectionClosed;

        public MqttClient(string brokerHostName)
            : this(brokerHostName, 1883, false, null, null, MqttSslProtocols.None)
        {
        }

        public MqttClient(string brokerHostName, int brokerPort, bool secure, X509Certificate caCert, X509Certificate clientCert, MqttSslProtocols sslProtocol)
        {
            host = brokerHostName;
            port = brokerPort;
            this.secure = secure;
            this.caCert = caCert;
            this.clientCert = clientCert;
            this.sslProtocol = sslProtocol;
        }

        public bool IsConnected { get; private set; }

        public bool IsRunning { get; private set; }

        /// <summary>
        /// Sends CONNECT and returns the broker's CONNACK code. Network and TLS failures throw.
        /// </summary>
        public byte Connect(string clientId, string username, string password, bool cleanSession, ushort keepAlivePeriod)
        {
            tcp = new TcpClient();
            try
            {
                tcp.Connect(host, port);
                stream = tcp.GetStream();
                if (secure)
                {
                    SslStream ssl = new SslStream(stream, false, ValidateServerCertificate);
                    X509CertificateCollection certs = new X509CertificateCollection();
                    if (clientCert != null)
                    {
                        certs.Add(clientCert);
                    }
                    ssl.AuthenticateAsClient(host, certs, sslProtocol == MqttSslProtocols.TLSv1_2 ? SslProtocols.Tls12 : SslProtocols.None, false);
                    stream = ssl;
                }

                MemoryStream body = new MemoryStream();
                WriteString(body, "MQTT");
                body.WriteByte(4);
                int flags = cleanSession ? 0x02 : 0x00;
                if (username != null)
                {
                    flags |= 0x80;
                    if (password != null)
                    {
                        flags |= 0x40;
                    }
                }
                body.WriteByte((byte)flags);
                body.WriteByte((byte)(keepAlivePeriod >> 8));
                body.WriteByte((byte)keepAlivePeriod);
                WriteString(body, clientId ?? "");
                if ((flags & 0x80) != 0)
                {
                    WriteString(body, username);
                }
                if ((flags & 0x40) != 0)
                {
                    WriteString(body, password);
                }
                Send(0x10, body.ToArray());

                tcp.ReceiveTimeout = 30000;
                byte[] connack = ReadPacket(out byte header);
                tcp.ReceiveTimeout = 0;
                if (header != 0x20 || connack.Length != 2)
                {
                    throw new IOException("The broker did not answer with CONNACK");
                }
                if (connack[1] != MqttMsgConnack.CONN_ACCEPTED)
                {
                    tcp.Close();
                    return connack[1];
                }
            }
            catch
            {
                tcp.Close();
                // The socket, IO or TLS exception is rethrown as it is, whereas M2Mqtt wraps
                // connection failures in MqttConnectionException.
                throw;
            }

            lastReceived = DateTime.UtcNow;
            IsConnected = true;
            IsRunning = true;
            new Thread(ReceiveLoop) { IsBackground = true }.Start();
            new Thread(DispatchLoop) { IsBackground = true }.Start();
            if (keepAlivePeriod > 0)
            {
                new Thread(() => KeepAliveLoop(keepAlivePeriod)) { IsBackground = true }.Start();
            }
            return MqttMsgConnack.CONN_ACCEPTED;
        }

        public ushort Subscribe(string[] topics, byte[] qosLevels)
        {
            ushort id = NextId();
            MemoryStream body = new MemoryStream();
            WriteId(body, id);
            for (int i = 0; i < topics.Length; i++)
            {
                WriteString(body, topics[i]);
                body.WriteByte(qosLevels[i]);
            }
            Send(0x82, body.ToArray());
            return id;
        }

        public ushort Unsubscribe(string[] topics)
        {
            ushort id = NextId();
            MemoryStream body = new MemoryStream();
            WriteId(body, id);
            foreach (string topic in topics)
            {
                WriteString(body, topic);
            }
            Send(0xA2, body.ToArray());
            return id;
        }

        /// <summary>
        /// The packet is written and its id returned at once. A QoS 1 or 2 message is not kept for
        /// resending, and PUBACK is not acted on. M2Mqtt instead keeps such messages in its
        /// inflight queue and raises MqttMsgPublished, an event this stub does not have.
        /// </summary>
        public ushort Publish(string topic, byte[] message, byte qosLevel, bool retain)
        {
            ushort id = 0;
            MemoryStream body = new MemoryStream();
            WriteString(body, topic);
            if (qosLevel > 0)
            {
                id = NextId();
                WriteId(body, id);
            }
            body.Write(message, 0, message.Length);
            Send((byte)(0x30 | (qosLevel << 1) | (retain ? 1 : 0)), body.ToArray());
            return id;
        }

        public void Disconnect()
        {
            if (IsConnected)
            {
                Send(0xE0, new byte[0]);
                Close();
            }
        }

        private void ReceiveLoop()
        {
            try
            {
                while (true)
                {
                    byte[] body = ReadPacket(out byte header);
                    lastReceived = DateTime.UtcNow;
                    switch (header >> 4)
                    {
                        case 3:
                            // PUBLISH: QoS 1 is answered with PUBACK, QoS 2 with PUBREC.
                            int qos = (header >> 1) & 0x03;
                            int topicLength = (body[0] << 8) | body[1];
                            string topic = Encoding.UTF8.GetString(body, 2, topicLength);
                            int offset = 2 + topicLength;
                            if (qos > 0)
                            {
                                Send((byte)(qos == 1 ? 0x40 : 0x50), new byte[] { body[offset], body[offset + 1] });
                                offset += 2;
                            }
                            byte[] message = new byte[body.Length - offset];
                            Array.Copy(body, offset, message, 0, message.Length);
                            events.Add(() => MqttMsgPublishReceived?.Invoke(this, new MqttMsgPublishEventArgs(topic, message)));
                            break;
                        case 6:
                            // PUBREL of a QoS 2 delivery.
                            Send(0x70, new byte[] { body[0], body[1] });
                            break;
                        case 9:
                            ushort subscribed = (ushort)((body[0] << 8) | body[1]);
                            events.Add(() => MqttMsgSubscribed?.Invoke(this, new MqttMsgSubscribedEventArgs(subscribed)));
                            break;
                        case 11:
                            ushort unsubscribed = (ushort)((body[0] << 8) | body[1]);
                            events.Add(() => MqttMsgUnsubscribed?.Invoke(this, new MqttMsgUnsubscribedEventArgs(unsubscribed)));
                            break;
                    }
                }
            }
            catch (Exception)
            {
                // The connection is gone: closed by the broker, by Disconnect, or by the keep-alive check.
            }
            Close();
            IsRunning = false;
            events.Add(() => ConnectionClosed?.Invoke(this, EventArgs.Empty));
            events.CompleteAdding();
        }

        private void DispatchLoop()
        {
            foreach (Action raise in events.GetConsumingEnumerable())
            {
                raise();
            }
        }

        private void KeepAliveLoop(ushort keepAlivePeriod)
        {
            TimeSpan period = TimeSpan.FromSeconds(keepAlivePeriod);
            while (!closing.WaitOne(period))
            {
                try
                {
                    // Nothing heard (not even PINGRESP) for two periods means the link is dead.
                    if (DateTime.UtcNow - lastReceived > period + period)
                    {
                        throw new IOException("No answer from the broker");
                    }
                    Send(0xC0, new byte[0]);
                }
                catch (Exception)
                {
                    Close();
                }
            }
        }

        private void Close()
        {
            lock (writeLock)
            {
                if (!IsConnected)
                {
                    return;
                }
                IsConnected = false;
            }
            closing.Set();
            try
            {
                tcp.Client.Shutdown(SocketShutdown.Both);
            }
            catch (Exception)
            {
            }
            tcp.Close();
        }

        private bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            if (errors == SslPolicyErrors.None)
            {
                return true;
            }
            // With a CA certificate given, a chain that ends in that CA is accepted too.
            if (caCert == null || errors != SslPolicyErrors.RemoteCertificateChainErrors)
            {
                return false;
            }
            X509Certificate2 ca = new X509Certificate2(caCert);
            X509Chain own = new X509Chain();
            own.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            own.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;
            own.ChainPolicy.ExtraStore.Add(ca);
            return own.Build(new X509Certificate2(certificate))
                && own.ChainElements[own.ChainElements.Count - 1].Certificate.Thumbprint == ca.Thumbprint;
        }

        private ushort NextId()
        {
            return (ushort)((Interlocked.Increment(ref lastId) - 1) % 65535 + 1);
        }

        private void Send(byte header, byte[] body)
        {
            if (stream == null)
            {
                throw new InvalidOperationException("The client is not connected");
            }
            MemoryStream packet = new MemoryStream();
            packet.WriteByte(header);
            int length = body.Length;
            do
            {
                int digit = length % 128;
                length /= 128;
                packet.WriteByte((byte)(length > 0 ? digit | 0x80 : digit));
            }
            while (length > 0);
            packet.Write(body, 0, body.Length);
            lock (writeLock)
            {
                stream.Write(packet.GetBuffer(), 0, (int)packet.Length);
                stream.Flush();
            }
        }

        private byte[] ReadPacket(out byte header)
        {
            header = ReadBytes(1)[0];
            int length = 0;
            int multiplier = 1;
            byte digit;
            do
            {
                digit = ReadBytes(1)[0];
                length += (digit & 0x7F) * multiplier;
                multiplier *= 128;
            }
            while ((digit & 0x80) != 0);
            return ReadBytes(length);
        }

        private byte[] ReadBytes(int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n == 0)
                {
                    throw new EndOfStreamException();
                }
                read += n;
            }
            return buffer;
        }

        private static void WriteId(MemoryStream body, ushort id)
        {
            body.WriteByte((byte)(id >> 8));
            body.WriteByte((byte)id);
        }

        private static void WriteString(MemoryStream body, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            body.WriteByte((byte)(bytes.Length >> 8));
            body.WriteByte((byte)bytes.Length);
            body.Write(bytes, 0, bytes.Length);
        }
    }
}
