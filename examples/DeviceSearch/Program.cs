/*
 * Searches for devices and prints one line for each. It takes the local interface's IPv4 address
 * from the command line, configures a SolriroManager to also search the device manager and load
 * mocks, then prints each device with its connection type and location.
 */
using System;
using Solriro;
using Solriro.Devices;

namespace DeviceSearch
{
    /// <summary>
    /// WinSolriroLib の使用例: LAN の WD ユニット、デバイスマネージャの仮想COM、モックを検索して表示する
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            // Without an address argument it prints usage and exits with code 1.
            if (args.Length < 1)
            {
                Console.WriteLine("usage: DeviceSearch.exe LOCAL_IP   (the IPv4 address of the interface to search from)");
                return 1;
            }

            SolriroResource.Load(SolriroResource.BootAppType.Portable, "");

            SolriroManager manager = new SolriroManager();
            manager.EtherOptions.LocalIp = args[0];
            manager.UseDeviceManagerSearch = true;
            manager.LoadMocks();

            foreach (Device device in manager.GetDevices())
            {
                ConnectionInfo connection = device.ConnectionInfo;
                // Ethernet connections show their IP and MAC address; any other type shows its
                // virtual COM name.
                string where = connection.Type == ConnectionInfo.Types.Ether
                    ? connection.Ethernet.IpAddress + " " + connection.Ethernet.MacAddress
                    : connection.VirtualComName;
                Console.WriteLine("{0} | {1} | {2}", device, connection.Type, where);
            }
            // Returns 0 even when no devices were found.
            return 0;
        }
    }
}
