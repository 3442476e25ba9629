/*
 * Reads the machine's network interfaces to report local addresses and an identifier. Only
 * interfaces whose status is Up contribute addresses. IPv4 strings are ranked by IPBiggerThan,
 * which compares dotted octets numerically from the left, so the single-address and list methods
 * share one ordering. The identifier comes from the first interface with a non-empty hardware
 * address, and a DNS lookup supplies the API host name.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace torvolin.common.toolkit
{
class NetX
{
    public static string GetLocalIPAddress()
    {
        var addresses = new List<string>();
        var address = "0.0.0.0";
        foreach (NetworkInterface card in NetworkInterface.GetAllNetworkInterfaces())
        {
            if (card.OperationalStatus != OperationalStatus.Up) continue;
            foreach (UnicastIPAddressInformation ip in card.GetIPProperties().UnicastAddresses)
            {
                if (ip.Address.AddressFamily != AddressFamily.InterNetwork) continue;
                var ipAddr = ip.Address.ToString();
                if (ipAddr.Contains(":")) continue;
                addresses.Add(ipAddr);
                if (IPBiggerThan(ipAddr, address))
                {
                    address = ipAddr;
                }
            }
        }
        if(addresses.Count == 0) return "localhost";
        return address;
    }

    static bool IPBiggerThan(string a, string b)
    {
        if(!a.Contains(".") || !b.Contains(".")) return false;
        var aOctets = a.Split('.');
        var bOctets = b.Split('.');
        // The first differing octet decides, and equal addresses return false, so the test is
        // strict.
        for (var i = 0; i < aOctets.Length && i < bOctets.Length; i++)
        {
            var ia = int.Parse(aOctets[i]);
            var ib = int.Parse(bOctets[i]);
            if(ia == ib) continue;
            if(ia > ib) return true;
            return false;
        }
        return false;
    }

    public static string GetMacAddress()
    {
        foreach (NetworkInterface card in NetworkInterface.GetAllNetworkInterfaces())
        {
            var mac = card.GetPhysicalAddress().ToString();
            if (string.IsNullOrEmpty(mac)) continue;
            return mac;
        }
        // With no hardware address available, a new random GUID is returned, so the value differs
        // on every call.
        return Guid.NewGuid().ToString();
    }

    /// <summary>
    /// 取本机IP地址，从大到小排序
    /// </summary>
    public static List<string> GetLocalIPAddresses(bool ipv6 = false)
    {
        var addresses = new List<string>();
        var addressesV6 = new List<string>();
        foreach (NetworkInterface card in NetworkInterface.GetAllNetworkInterfaces())
        {
            if (card.OperationalStatus != OperationalStatus.Up) continue;
            foreach (UnicastIPAddressInformation ip in card.GetIPProperties().UnicastAddresses)
            {
                if (ip.Address.AddressFamily != AddressFamily.InterNetwork && ip.Address.AddressFamily != AddressFamily.InterNetworkV6) continue;
                var ipAddr = ip.Address.ToString();
                if (ipAddr.Contains(":"))
                {
                    if (ipv6)
                    {
                        addressesV6.Add(ipAddr);
                    }
                }
                else
                {
                    addresses.Add(ipAddr);
                }
            }
        }
        // IPv6 addresses gathered so far are not returned in this case.
        if (addresses.Count == 0)
        {
            addresses.Add("localhost");
            return addresses;
        }
        addresses.Sort((a, b) => IPBiggerThan(a, b) ? 1 : IPBiggerThan(b, a) ? -1 : 0);
        addresses.Reverse();
        addresses.AddRange(addressesV6);
        return addresses;
    }

    public static string GetApiServer()
    {
        return Dns.GetHostEntry("_api.fileshare.example").HostName;
    }
}
}
