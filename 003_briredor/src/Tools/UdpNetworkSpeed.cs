using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace briredor.Tools
{
    /// <summary>
    /// Sends UDP test packets to one endpoint, one after another, and times each reply. A packet
    /// with no reply within the timeout counts as lost; results of every PostData call accumulate.
    /// </summary>
    public class UdpNetworkSpeed
    {
        private string IP { get; set; }
        private int Port { get; set; }
        private int TimeOut { get; set; } = 1000;
        private IPEndPoint LocalEndPoint { get; set; }
        /// <summary>
        /// Round trip in ms of each packet, -1 for a lost one.
        /// </summary>
        private List<double> Delays = new List<double>();
        private List<SocketError> SendStatus = new List<SocketError>();
        private List<SocketError> RecStatus = new List<SocketError>();
        public bool DnsState { get; private set; } = true;

        public UdpNetworkSpeed(string ip, int port, int timeout = 1000)
        {
            IP = ip;
            Port = port;
            TimeOut = timeout;
        }

        /// <summary>
        /// Sends from localip:localport instead of a port the system picks.
        /// </summary>
        public UdpNetworkSpeed(string ip, int port, int timeout, string localip, int localport)
            : this(ip, port, timeout)
        {
            LocalEndPoint = new IPEndPoint(IPAddress.Parse(localip), localport);
        }

        /// <summary>
        /// Sends data count times, each time waiting up to the timeout for the reply.
        /// </summary>
        public void PostData(byte[] data, int count)
        {
            if (!IPAddress.TryParse(IP, out var address))
            {
                try
                {
                    address = Dns.GetHostAddresses(IP)[0];
                }
                catch
                {
                    // Nothing can be sent: every packet counts as lost.
                    DnsState = false;
                    for (int i = 0; i < count; i++)
                    {
                        Delays.Add(-1);
                        SendStatus.Add(SocketError.HostNotFound);
                    }
                    return;
                }
            }
            using (var socket = new Socket(address.AddressFamily, SocketType.Dgram, ProtocolType.Udp))
            {
                if (LocalEndPoint != null)
                {
                    socket.Bind(LocalEndPoint);
                }
                // Connected, the socket only takes replies from the server.
                socket.Connect(new IPEndPoint(address, Port));
                socket.ReceiveTimeout = TimeOut;
                var buffer = new byte[65536];
                for (int i = 0; i < count; i++)
                {
                    // A reply that came after its own timeout is dropped here, so that it is not
                    // taken for the reply to this packet.
                    while (socket.Available > 0)
                    {
                        socket.Receive(buffer);
                    }
                    var sw = Stopwatch.StartNew();
                    var sent = Call(() => socket.Send(data));
                    SendStatus.Add(sent);
                    if (sent != SocketError.Success)
                    {
                        Delays.Add(-1);
                        continue;
                    }
                    var received = Call(() => socket.Receive(buffer));
                    sw.Stop();
                    // Mono reports a receive timeout as WouldBlock.
                    received = received == SocketError.WouldBlock ? SocketError.TimedOut : received;
                    RecStatus.Add(received);
                    Delays.Add(received == SocketError.Success ? sw.Elapsed.TotalMilliseconds : -1);
                }
            }
        }

        private static SocketError Call(Func<int> action)
        {
            try
            {
                action();
                return SocketError.Success;
            }
            catch (SocketException e)
            {
                return e.SocketErrorCode;
            }
        }

        /// <summary>
        /// Average round trip of the answered packets only; -1 when none was answered.
        /// </summary>
        public int GetAverageValidPing()
        {
            var valid = Delays.Where(x => x >= 0).ToList();
            if (valid.Count == 0)
            {
                return -1;
            }
            // Truncates toward zero, like TcpRelay.
            return (int)valid.Average();
        }

        /// <summary>
        /// Lost packets in percent, truncated; 100 when nothing was sent.
        /// </summary>
        public int GetLoss()
        {
            if (Delays.Count == 0)
            {
                return 100;
            }
            return (int)((float)Delays.Count(x => x < 0) / (float)Delays.Count * 100);
        }

        /// <summary>
        /// The result of each send.
        /// </summary>
        public SocketError[] GetSendSockStatus()
        {
            return SendStatus.ToArray();
        }

        /// <summary>
        /// The result of waiting for each reply (TimedOut when none came in time).
        /// </summary>
        public SocketError[] GetRecSockStatus()
        {
            return RecStatus.ToArray();
        }
    }
}
