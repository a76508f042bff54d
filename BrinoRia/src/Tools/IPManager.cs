/*
 * Collects the IPv4 addresses of all local network interfaces, in the order the system lists them,
 * and leaves out every other address family; nothing filters out loopback or interfaces that are
 * down.
 */
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Alvirio.Tools
{
    /// <summary>
    /// 本机地址
    /// </summary>
    public static class IPManager
    {
        /// <summary>
        /// 本机各网卡的 IPv4 地址
        /// </summary>
        public static string[] GetLocalIpv4()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork)
                .Select(a => a.Address.ToString())
                .ToArray();
        }
    }
}
