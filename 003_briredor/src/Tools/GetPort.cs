/*
 * Reports which local ports are in use by reading fresh snapshots of TCP listeners, TCP
 * connections and UDP listeners from IPGlobalProperties. Each public check takes a new snapshot,
 * so its result reflects the moment of that call only.
 */
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;

namespace briredor.Tools
{
    public class GetPort
    {
        /// <summary>
        /// 获取端口占用情况
        /// </summary>
        /// <param name="type">端口类型</param>
        /// <returns></returns>
        public IList GetUsedIPEndPoint(PortType type = PortType.None)
        {
            IPGlobalProperties iproperties = IPGlobalProperties.GetIPGlobalProperties();
            IPEndPoint[] tcpListeners = iproperties.GetActiveTcpListeners();
            IPEndPoint[] udpListeners = iproperties.GetActiveUdpListeners();
            TcpConnectionInformation[] tcpConnections = iproperties.GetActiveTcpConnections();

            IList ipEndPoints = new List<IPEndPoint>();
            // None covers both protocols. A PortType value other than None, Tcp or Udp yields an
            // empty list.
            if (type == PortType.None || type == PortType.Tcp)
            {
                foreach (IPEndPoint endpoint in tcpListeners)
                {
                    ipEndPoints.Add(endpoint);
                }
                // The local ends of active connections are added, so a port that only has an
                // outgoing connection counts as used. A listening port that has accepted
                // connections can appear more than once.
                foreach (TcpConnectionInformation item in tcpConnections)
                {
                    ipEndPoints.Add(item.LocalEndPoint);
                }
            }
            if (type == PortType.None || type == PortType.Udp)
            {
                foreach (IPEndPoint endpoint in udpListeners)
                {
                    ipEndPoints.Add(endpoint);
                }
            }

            return ipEndPoints;
        }

        /// <summary>
        /// 判断端口是否被使用
        /// </summary>
        /// <param name="port">端口</param>
        /// <param name="type">端口类型</param>
        /// <returns></returns>
        public bool IsUsedIPEndPoint(int port, PortType type = PortType.None)
        {
            // This matches on the port number alone, whatever the address is.
            foreach (IPEndPoint item in GetUsedIPEndPoint(type))
            {
                if (item.Port == port)
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// 判断IP地址+端口是否被使用
        /// </summary>
        /// <param name="ip">IP地址</param>
        /// <param name="port">端口</param>
        /// <param name="type">端口类型</param>
        /// <returns></returns>
        public bool IsUsedIPEndPoint(string ip, int port, PortType type = PortType.None)
        {
            foreach (IPEndPoint item in GetUsedIPEndPoint(type))
            {
                if (item.Address.ToString() == ip && item.Port == port)
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// 获得未使用的端口（从起始端口递增端口）
        /// </summary>
        /// <param name="startPort"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public int GetUnusedPort(int startPort, PortType type = PortType.None)
        {
            // Each step takes a new snapshot. With start 8080 and ports 8080 and 8081 busy, it
            // returns 8082, and that port could still be taken before the caller binds to it.
            while (IsUsedIPEndPoint(startPort, type))
            {
                startPort++;
            }
            return startPort;
        }
    }
}
