/*
 * Helpers to reach the two test units: Manager builds a non-mock SolriroManager bound to a local
 * IP, Search lists devices from the fixture's host address, and Find picks one unit by its MAC.
 */
using System.Collections.Generic;
using System.Linq;
using Solriro;
using Solriro.Devices;

namespace WinSolriroLib.Tests
{
    /// <summary>
    /// The two WD unit stand-ins that tests/run starts, as it starts them.
    /// </summary>
    static class Units
    {
        public const string MacA = "00:80:4C:00:00:01";
        public const string MacB = "00:80:4C:00:00:02";
        public const string User = "admin";
        public const string PasswordA = "secret-a";

        public static SolriroManager Manager(string localIp)
        {
            // With UseMock off, the manager searches the network for the units.
            var manager = new SolriroManager { UseMock = false };
            manager.EtherOptions.LocalIp = localIp;
            return manager;
        }

        public static IList<Device> Search()
        {
            return Manager(LibraryFixture.HostIp).GetDevices();
        }

        public static EthernetOptions Find(string mac)
        {
            // SingleOrDefault returns null when no unit has the MAC and throws when more than one
            // does.
            return Search().Select(d => d.ConnectionInfo.Ethernet).SingleOrDefault(e => e.MacAddress == mac);
        }
    }
}
