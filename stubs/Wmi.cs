// Stand-in for Windows' WMI (System.Management), which can't be had off Windows. It holds the
// Win32_NetworkAdapterConfiguration objects in memory, filled at first from this machine's cards,
// and its methods change only those objects, never the machine itself.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        // The Win32_NetworkAdapterConfiguration objects, one a card.
        public static readonly List<ManagementObject> NetworkAdapterConfigurations =
            NetworkInterface.GetAllNetworkInterfaces().Select(FromCard).ToList();

        private readonly string query;

        public ManagementObjectSearcher(string query) { this.query = query; }

        public ManagementObjectCollection Get()
        {
            // Real WMI runs the whole WQL query, but this stub ignores the class named in it and
            // applies only one WHERE property = TRUE/FALSE test, so every query gives adapter
            // configurations.
            Match where = Regex.Match(query, @"\bWHERE\s+(\w+)\s*=\s*(TRUE|FALSE)\b", RegexOptions.IgnoreCase);
            return new ManagementObjectCollection(NetworkAdapterConfigurations.Where(o => !where.Success
                || Equals(o[where.Groups[1].Value], bool.Parse(where.Groups[2].Value))));
        }

        public void Dispose() { }   // nothing to release: the objects are in memory

        private static ManagementObject FromCard(NetworkInterface card)
        {
            IPInterfaceProperties p = card.GetIPProperties();
            var o = new ManagementObject();
            o["SettingID"] = card.Id;
            o["IPEnabled"] = p.UnicastAddresses.Count > 0;
            o["DHCPEnabled"] = true;   // .NET can't tell here: IsDhcpEnabled throws
            o["IPAddress"] = p.UnicastAddresses.Select(u => u.Address.ToString()).ToArray();
            o["IPSubnet"] = p.UnicastAddresses.Select(u => u.Address.AddressFamily == AddressFamily.InterNetwork
                ? u.IPv4Mask.ToString() : u.PrefixLength.ToString()).ToArray();
            o["DefaultIPGateway"] = p.GatewayAddresses.Select(g => g.Address.ToString()).ToArray();
            o["DNSServerSearchOrder"] = p.DnsAddresses.Select(d => d.ToString()).ToArray();
            return o;
        }
    }

    public class ManagementObjectCollection : List<ManagementObject>, IDisposable
    {
        public ManagementObjectCollection(IEnumerable<ManagementObject> objects) : base(objects) { }

        public void Dispose() { }   // nothing to release: the objects are in memory
    }

    public class ManagementObject
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public object this[string propertyName]
        {
            // An unknown property name throws KeyNotFoundException here, whereas System.Management
            // throws a ManagementException.
            get { return properties[propertyName]; }
            set { properties[propertyName] = value; }
        }

        public object InvokeMethod(string methodName, object[] args)
        {
            switch (methodName)
            {
                case "EnableStatic":
                    var addresses = (string[])args[0];
                    var masks = (string[])args[1];
                    // The stub checks only that every address and mask parses as an IP address,
                    // and a pass changes only these in-memory properties.
                    if (addresses.Concat(masks).Any(a => !IPAddress.TryParse(a, out _))) return 70u;   // invalid IP address
                    properties["IPAddress"] = addresses;
                    properties["IPSubnet"] = masks;
                    properties["DHCPEnabled"] = false;
                    return 0u;
                case "EnableDHCP":
                    properties["DHCPEnabled"] = true;
                    return 0u;
                case "SetGateways":
                    properties["DefaultIPGateway"] = args[0];
                    return 0u;
                case "SetDNSServerSearchOrder":
                    properties["DNSServerSearchOrder"] = args[0];
                    return 0u;
                default:
                    throw new ArgumentException("No method " + methodName);
            }
        }
    }
}
