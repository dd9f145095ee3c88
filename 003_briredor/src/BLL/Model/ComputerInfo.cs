/*
 * Gathers this machine's processor, disk and BIOS ids, MAC and IPv4 addresses on the first read of
 * Instance, and keeps them for the rest of the process. The ids come from ReadWmi queries. The
 * addresses come from the adapters that are up and not loopback, preferring one with a gateway for
 * MAC and IP.
 */
using System;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace briredor.BLL.Model
{
    /// <summary>
    /// This machine's ids and addresses, read once (hardware ids through WMI) and sent with every
    /// log record. A value that can't be read is empty.
    /// </summary>
    public sealed class ComputerInfo
    {
        /// <summary>
        /// Lazy&lt;T&gt; is thread-safe by default, so concurrent first reads still build only one
        /// instance.
        /// </summary>
        private static readonly Lazy<ComputerInfo> lazy = new Lazy<ComputerInfo>(() => new ComputerInfo());
        public static ComputerInfo Instance { get { return lazy.Value; } }

        public string MAC { get; private set; }
        public string CPUID { get; private set; }
        public string DiskID { get; private set; }
        public string IP { get; private set; }
        public string LocalIp { get; private set; }
        public string SerialNumber { get; private set; }

        private ComputerInfo()
        {
            CPUID = ReadWmi("Win32_Processor", "ProcessorId");
            DiskID = ReadWmi("Win32_DiskDrive", "SerialNumber");
            SerialNumber = ReadWmi("Win32_BIOS", "SerialNumber");
            NetworkInterface[] up = NetworkInterface.GetAllNetworkInterfaces()
                .Where(x => x.OperationalStatus == OperationalStatus.Up && x.NetworkInterfaceType != NetworkInterfaceType.Loopback).ToArray();
            // The first adapter with a gateway, otherwise the first adapter that is up. It is null
            // when none is up, which leaves MAC and IP empty.
            NetworkInterface main = up.FirstOrDefault(x => x.GetIPProperties().GatewayAddresses.Any()) ?? up.FirstOrDefault();
            MAC = main?.GetPhysicalAddress().ToString() ?? string.Empty;
            IP = Ipv4(main);
            LocalIp = string.Join(",", up.Select(Ipv4).Where(x => x.Length > 0));
        }

        private static string Ipv4(NetworkInterface adapter)
        {
            // The adapter's first IPv4 unicast address, or empty for a null adapter or one with no
            // IPv4 address.
            return adapter?.GetIPProperties().UnicastAddresses
                .FirstOrDefault(x => x.Address.AddressFamily == AddressFamily.InterNetwork)?.Address.ToString() ?? string.Empty;
        }

        /// <summary>
        /// The first value of property that WMI gives for wmiClass; empty when there is none.
        /// </summary>
        internal static string ReadWmi(string wmiClass, string property)
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT " + property + " FROM " + wmiClass))
                {
                    foreach (ManagementBaseObject item in searcher.Get())
                    {
                        // A value that is only whitespace trims to empty and is skipped, so the
                        // next object is tried.
                        string value = item[property]?.ToString().Trim();
                        if (!string.IsNullOrEmpty(value))
                            return value;
                    }
                }
            }
            catch (Exception)
            {
            }
            // Reached when the query fails or gives no non-empty value.
            return string.Empty;
        }
    }
}
