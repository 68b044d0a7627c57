/*
 * Holds the settings an Ethernet device search runs with and lists the machine's own IPv4
 * addresses. The local address to bind starts blank, and both search-method switches start on.
 */
using System.Collections.Generic;
using System.Net;

namespace Solriro.Commands
{
    public class EthernetSearchOptions
    {
        public EthernetSearchOptions()
        {
            // LocalIp starts as EthernetCommon.IP_BLANK. SolriroManager.SendCommand passes it to
            // UdpConnector.Open as the local address to bind.
            LocalIp = EthernetCommon.IP_BLANK;
            UseConfigWDSearch = true;
            UseSolriroSearch = true;
        }

        public string LocalIp { get; set; }

        public bool UseConfigWDSearch { get; set; }
        public bool UseSolriroSearch { get; set; }

        /// <summary>
        /// ローカルに存在するIPアドレスを全て取得する
        /// </summary>
        /// <returns>ローカルに存在するIPアドレス、IPV6アドレスは除く</returns>
        public static List<string> GetVaildIp()
        {
            IPHostEntry hostEntry = null;

            // Get host related information.
            try
            {
                string hostName = Dns.GetHostName();
                hostEntry = Dns.GetHostEntry(hostName);
            }
            catch
            {
                // Any failure while resolving the host name yields an empty list rather than an
                // exception.
                hostEntry = null;
            }
            List<string> list = new List<string>();
            if (hostEntry != null)
            {
                foreach (IPAddress ip in hostEntry.AddressList)
                {
                    if (IPAddress.IsLoopback(ip) != true && ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        list.Add(ip.ToString());
                    }
                }
            }

            return list;
        }

    }
}
