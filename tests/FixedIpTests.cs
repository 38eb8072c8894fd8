/*
 * Tests FixedIp against the in-memory WMI objects. Each test adds its own fake adapter
 * configuration to the shared static list, calls FixedIp, and then checks either the properties
 * FixedIp wrote back or the message it returned.
 */
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using Fenvavia;
using Xunit;

// One class, so that no two tests change the stand-in's cards at once.
public class FixedIpTests
{
    /// <summary>
    /// Cards are appended to a static list that is never cleared, so every id must differ across
    /// tests. The object is returned so that a test can read what FixedIp wrote into it, and
    /// DHCPEnabled starts true.
    /// </summary>
    private static ManagementObject AddCard(string id, bool ipEnabled, string[] ips, string[] masks,
                                            string[] gateways = null, string[] dns = null)
    {
        var c = new ManagementObject();
        c["SettingID"] = id;
        c["IPEnabled"] = ipEnabled;
        c["DHCPEnabled"] = true;
        c["IPAddress"] = ips;
        c["IPSubnet"] = masks;
        c["DefaultIPGateway"] = gateways;
        c["DNSServerSearchOrder"] = dns;
        ManagementObjectSearcher.NetworkAdapterConfigurations.Add(c);
        return c;
    }

    [Fact]
    public void MakeFixedKeepsTheIPv4SettingsAndMakeAutomaticUndoesIt()
    {
        ManagementObject c = AddCard("{card}", true,
            new[] { "fe80::1", "169.254.3.4", "192.0.2.10" }, new[] { "64", "255.255.0.0", "255.255.255.0" },
            new[] { "fe80::ff", "192.0.2.1" }, new[] { "2001:db8::53", "192.0.2.53" });

        Assert.Null(FixedIp.MakeFixed("{card}"));
        Assert.Equal(new[] { "192.0.2.10" }, (string[])c["IPAddress"]);
        Assert.Equal(new[] { "255.255.255.0" }, (string[])c["IPSubnet"]);
        Assert.Equal(new[] { "192.0.2.1" }, (string[])c["DefaultIPGateway"]);
        Assert.Equal(new[] { "192.0.2.53" }, (string[])c["DNSServerSearchOrder"]);
        // The id is passed in upper case here, so the card lookup is expected to ignore case.
        Assert.True(FixedIp.IsFixed("{CARD}"));

        Assert.Null(FixedIp.MakeAutomatic("{card}"));
        Assert.False(FixedIp.IsFixed("{card}"));
        // Returning to automatic is expected to clear the DNS list to null as well.
        Assert.Null(c["DNSServerSearchOrder"]);
    }

    [Fact]
    public void MakeFixedRefusesWithoutAnAddressToKeepOrWhenWindowsRefusesIt()
    {
        // This card has only link-local addresses (169.254.x.x and fe80::), so there is no address
        // to keep.
        AddCard("{link-local-card}", true, new[] { "169.254.3.4", "fe80::1" }, new[] { "255.255.0.0", "64" });
        Assert.Equal("This card has no address from the network yet, so there is nothing to keep. Connect it first.",
                     FixedIp.MakeFixed("{link-local-card}"));

        AddCard("{bad-address-card}", true, new[] { "192.0.2.300" }, new[] { "255.255.255.0" });
        Assert.Equal("Windows refused to set the address (code 70).", FixedIp.MakeFixed("{bad-address-card}"));
    }

    [Fact]
    public void CardsWithIpOffOrUnknownAreNotFound()
    {
        // A card with IPEnabled false is expected to be treated the same as an id that is not
        // there.
        AddCard("{ip-off-card}", false, new string[0], new string[0]);
        foreach (string id in new[] { "{ip-off-card}", "{no-such-card}" })
        {
            Assert.Null(FixedIp.IsFixed(id));
            Assert.Equal("That network card was not found (is it still connected?).", FixedIp.MakeFixed(id));
            Assert.Equal("That network card was not found.", FixedIp.MakeAutomatic(id));
        }
    }

    [Fact]
    public void AdapterNameGivesTheCardsNameOrTheIdItself()
    {
        // This uses a real card of the machine, so it needs at least one interface, because First
        // throws on none. The upper-cased id checks that the match ignores case.
        NetworkInterface card = NetworkInterface.GetAllNetworkInterfaces().First();
        Assert.Equal(card.Name, FixedIp.AdapterName(card.Id.ToUpperInvariant()));
        Assert.Equal("{no-such-card}", FixedIp.AdapterName("{no-such-card}"));
    }
}
