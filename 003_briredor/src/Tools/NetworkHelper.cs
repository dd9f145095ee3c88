/*
 * Static helpers for Windows network lookups: reading the ARP cache by running arp -a, DNS name
 * and address lookups, resolving one MAC address through the SendARP API, and finding a free TCP
 * port. The methods share no state and can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;

namespace briredor.Tools
{
    /// <summary>
    /// IP与Mac Pair
    /// </summary>
    public struct MacIpPair
    {
        /// <summary>
        /// 主机名
        /// </summary>
        public string HostName;
        /// <summary>
        /// Mac位置
        /// </summary>
        public string MacAddress;
        /// <summary>
        /// Ip位置
        /// </summary>
        public string IpAddress;

        /// <summary>
        /// Prints the three fields tab-separated; pairs from GetAllMacAddressesAndIppairs have no
        /// HostName, so the text after "HostName:" is empty.
        /// </summary>
        public override string ToString()
        {
            string result = "";
            result += "HostName:" + HostName + "\t" + IpAddress + "\t" + MacAddress;

            return result;
        }
    }

    /// <summary>
    /// 網路協助
    /// </summary>
    public class NetworkHelper
    {

        [DllImport("Iphlpapi.dll")]
        static extern int SendARP(Int32 dest, Int32 host, ref Int64 mac, ref Int32 length);
        [DllImport("Ws2_32.dll")]
        static extern Int32 inet_addr(string ip);

        /// <summary>
        /// 取得Mac List
        /// </summary>
        /// <returns></returns>
        public static List<MacIpPair> GetAllMacAddressesAndIppairs()
        {
            List<MacIpPair> result = new List<MacIpPair>();

            Process pProcess = new Process();
            pProcess.StartInfo.FileName = "arp";
            pProcess.StartInfo.Arguments = "-a ";
            pProcess.StartInfo.UseShellExecute = false;
            pProcess.StartInfo.RedirectStandardOutput = true;
            pProcess.StartInfo.CreateNoWindow = true;
            pProcess.Start();
            // ReadToEnd blocks until arp closes its output, so the whole table is read before
            // parsing.
            string strOutput = pProcess.StandardOutput.ReadToEnd();

            string pattern = @"(?<ip>([0-9]{1,3}\.?){4})\s*(?<mac>([a-f0-9]{2}-?){6})";

            foreach (Match match in Regex.Matches(strOutput, pattern, RegexOptions.IgnoreCase))
            {
                result.Add(new MacIpPair()
                {
                    MacAddress = match.Groups["mac"].Value,
                    IpAddress = match.Groups["ip"].Value
                });
            }

            return result;
        }


        /// <summary>
        /// 获取远程主机的IP地址
        /// </summary>
        /// <param name="RemoteHostName">远程主机名</param>
        /// <returns></returns>
        [Obsolete]
        public static string[] getRemoteIP(String RemoteHostName)
        {

            IPHostEntry hostEntry = Dns.GetHostEntry(RemoteHostName);//获得远程主机地址

            //hostEntry.AddressList 远程主机地址列表

            String[] addresses = new String[hostEntry.AddressList.Length];

            for (int i = 0; i < hostEntry.AddressList.Length; ++i)
                addresses[i] = hostEntry.AddressList[i].ToString();

            return addresses;//取得IP 
        }

        /// <summary>
        /// 获取指定IP的HostName
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        public static string GetRemoteHostName(string ip)
        {
            // Passing an address string makes GetHostEntry do a reverse lookup; a failed lookup
            // throws.
            return Dns.GetHostEntry(ip).HostName;
        }//函数结束


        /// <summary>
        /// 通过IP得到MAC地址
        /// </summary>
        /// <param name="localIP">本机IP</param>
        /// <param name="remoteIP">远程IP</param>
        /// <returns>MAC地址</returns>
        public static string getRemoteMac(String localIP, String remoteIP)
        {
            // Fallback used only when the ARP call throws; it formats to FF-FF-FF-FF-FF-FF.
            String reMac = "FFFFFFFFFFFF";

            Int32 desIP = inet_addr(remoteIP); //目的ip
            Int32 srcIP = inet_addr(localIP);  //本地ip

            try
            {
                Int64 macInfo = new Int64();
                // Tells SendARP the buffer holds six bytes, the length of a MAC address.
                Int32 len = 6;

                //Microsoft SDK (IPHLPAPI库中获得)函数SendARP比较简单，可以给一个IP就可以直接发起ARP包直接获得MAC地址
                SendARP(desIP, srcIP, ref macInfo, ref len);

                // On a little-endian machine the first MAC byte lands lowest in macInfo, and the
                // hex text drops leading zeros. Example: 11-22-33-44-55-0F becomes 0x0F5544332211,
                // text "f5544332211" (11 chars), which formatMacAddres pads and reverses back. If
                // macInfo stays 0, the text is "0" and the result is empty.
                return formatMacAddres(Convert.ToString(macInfo, 16));



            }
            catch (Exception e)
            {
                Console.WriteLine("Error:{0}", e.Message);
            }


            return formatMacAddres(reMac);

        }
        #region private
        private static String formatMacAddres(String macAdd)
        {
            //格式化用
            StringBuilder newStr = new StringBuilder();

            // Restores one leading zero lost in the hex conversion; any length other than 12 after
            // this returns an empty string.
            macAdd = (macAdd.Length == 11) ? "0" + macAdd : macAdd;
            if (macAdd.Length == 12)
            {
                for (int i = 0; i < macAdd.Length; i += 2)
                {
                    String str = macAdd.Substring(i, 2) + "-";
                    // Inserting each pair at the front reverses the byte order, undoing the
                    // little-endian layout of the Int64.
                    newStr.Insert(0, str);

                }
            }
            else
                return "";

            // The trailing dash comes from the first pair, which ends up last.
            return newStr.ToString().Trim('-').ToUpper();
        }
        #endregion

        /// <summary>
        /// 取得開啟Port號
        /// </summary>
        /// <param name="startport"></param>
        /// <returns></returns>
        public static int GetPort(int startport)
        {
            GetPort getport = new GetPort();
            // Delegates to a new GetPort instance, asking for a TCP port starting from startport.
            return getport.GetUnusedPort(startport, PortType.Tcp);
        }

    }
}
