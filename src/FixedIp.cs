/*
 * Switches a Windows network adapter between DHCP and static addressing through WMI's
 * Win32_NetworkAdapterConfiguration, matching the adapter by its SettingID. Each public method
 * fetches the adapter's configuration object again through Config, then reads its properties or
 * invokes WMI methods on it. MakeFixed copies the adapter's current IPv4 addresses, masks,
 * gateways and DNS servers into static settings, and MakeAutomatic turns DHCP back on. Both return
 * null on plain success and a message otherwise, with any exception reduced to its message.
 * AdapterName maps the id to a display name through NetworkInterface and falls back to the id
 * itself.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Management;

namespace Fenvavia
{
    public static class FixedIp
    {
        // ── The NIC settings straight from Windows, via WMI ──────────────────
        private static ManagementObject Config(string adapterId)
        {
            // Every IP-enabled NIC.
            using (var searcher = new ManagementObjectSearcher(
                       "SELECT * FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled = TRUE"))
            using (ManagementObjectCollection all = searcher.Get())
                foreach (ManagementObject c in all)
                    if (string.Equals((string)c["SettingID"], adapterId, StringComparison.OrdinalIgnoreCase)) return c;
            return null;
        }

        /// <summary>True = already fixed, false = automatic, null = cannot tell.</summary>
        public static bool? IsFixed(string adapterId)
        {
            try
            {
                ManagementObject c = Config(adapterId);
                // No IP-enabled adapter with this id gives null, and so does any exception, so
                // callers cannot tell the two apart.
                if (c == null) return null;
                // DHCPEnabled false means the address is set by hand, hence the negation.
                return !(bool)c["DHCPEnabled"];
            }
            catch { return null; }
        }

        public static string MakeFixed(string adapterId)
        {
            try
            {
                ManagementObject c = Config(adapterId);
                if (c == null) return "That network card was not found (is it still connected?).";

                // Keep the SAME address — we are only deciding who hands it out.
                string[] ips = c["IPAddress"]  as string[];
                // The address and subnet arrays are parallel, so masks[i] belongs to ips[i].
                string[] masks = c["IPSubnet"] as string[];
                string[] gw  = c["DefaultIPGateway"] as string[];
                string[] dns = c["DNSServerSearchOrder"] as string[];

                // The usable address is IPv4 — NOT "169.254.*", which is the Windows
                // AUTOMATIC fallback and is worthless as a manual address.
                var keep = Enumerable.Range(0, ips == null ? 0 : ips.Length)
                                     .Where(i => ips[i].Contains('.') && !ips[i].StartsWith("169.254.")).ToList();
                if (keep.Count == 0)
                    return "This card has no address from the network yet, so there is nothing to keep. Connect it first.";

                // A result other than 0 or 1 stops here, before any gateway or DNS change.
                uint r = (uint)c.InvokeMethod("EnableStatic",
                    new object[] { keep.Select(i => ips[i]).ToArray(), keep.Select(i => masks[i]).ToArray() });
                // 0 = done; 1 = done but a restart is needed for it to take.
                if (r != 0 && r != 1) return "Windows refused to set the address (code " + r + ").";

                if (gw != null && gw.Length > 0)
                {
                    // Each kept gateway is given metric 1.
                    string[] keepGw = gw.Where(g => g.Contains('.')).ToArray();   // skip the IPv6 link-local entries
                    if (keepGw.Length > 0)
                        c.InvokeMethod("SetGateways", new object[] { keepGw, keepGw.Select(x => (ushort)1).ToArray() });
                }
                // DNS servers are filtered to IPv4 the same way. If every entry is IPv6, an empty
                // array is passed.
                if (dns != null && dns.Length > 0)
                    c.InvokeMethod("SetDNSServerSearchOrder", new object[] { dns.Where(d => d.Contains('.')).ToArray() });

                // A null result means the change applied without a restart.
                return r == 1 ? "Done — Windows asks for a restart before the fixed address takes effect." : null;
            }
            catch (Exception ex) { return ex.Message; }
        }

        public static string MakeAutomatic(string adapterId)
        {
            try
            {
                ManagementObject c = Config(adapterId);
                if (c == null) return "That network card was not found.";
                uint r = (uint)c.InvokeMethod("EnableDHCP", null);
                if (r != 0 && r != 1) return "Windows refused (code " + r + ").";
                // This runs only after EnableDHCP returned 0 or 1.
                c.InvokeMethod("SetDNSServerSearchOrder", new object[] { null });   // back to automatic DNS too
                return r == 1 ? "Done — Windows asks for a restart before the change takes effect." : null;
            }
            catch (Exception ex) { return ex.Message; }
        }

        public static string AdapterName(string adapterId)
        {
            try
            {
                NetworkInterface n = NetworkInterface.GetAllNetworkInterfaces()
                    .FirstOrDefault(x => string.Equals(x.Id, adapterId, StringComparison.OrdinalIgnoreCase));
                // The id is matched ignoring case, and an unknown id is returned unchanged.
                return n == null ? adapterId : n.Name;
            }
            catch { return adapterId; }
        }
    }
}
