/*
 * Finds WD devices by broadcasting a search command over UDP from the chosen local interface,
 * collecting replies for about one second, and turning each distinct reply into a Device. One
 * WdSearchCommand both builds the broadcast and parses every reply in turn, so its properties
 * describe only the reply last passed to SetResponse. Devices are keyed by MAC address, and the
 * first valid reply for a MAC is the one kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Solriro.Devices;
using Solriro.Drivers;
using Solriro.Commands;

namespace Solriro.Commands
{
    /// <summary>
    /// Ethernet検索のクラス
    /// </summary>
    class EthernetSearch
    {
        /// <summary>
        /// Ethernet接続できるデバイスを検索し、リストに追加する。
        /// </summary>
        /// <param name="options"></param>
        /// <returns></returns>
        public List<Device> GetDevices(EthernetSearchOptions options)
        {
            UdpConnector connector = null;
            WdSearchCommand wdsearch = null;
            List<string> searchDeviceId = null;
            ConnectionInfo connectionInfo = null;
            DeviceId id = null;
            GroupId groupId = null;
            List<Device> devices = new List<Device>();

            // When options is null or UseConfigWDSearch is off, the empty list is returned without
            // touching the network.
            if (options != null)
            {
                if (options.UseConfigWDSearch)
                {
                    connector = new UdpConnector();
                    int port = 9090;

                    // Binds to LocalIp on port 9090, which is also the broadcast target port. If
                    // binding fails, an empty list is returned.
                    if (!connector.Open(port, options.LocalIp))
                    {
                        return devices;
                    }

                    wdsearch = new WdSearchCommand();
                    connector.Broadcast(wdsearch.GetBytes());

                    // Polls ten times at 100 ms intervals, about one second in total. Each Receive
                    // drains what has arrived so far, and replies arriving after the loop are not
                    // read.
                    for (int i = 0; i < 10; i++)
                    {
                        System.Threading.Thread.Sleep(100);

                        connector.Receive();
                    }

                    searchDeviceId = new List<string>();

                    foreach (byte[] response in connector.ReceivedData)
                    {
                        if (wdsearch.ValidResponse(response))
                        {
                            // SetResponse overwrites the shared parser state, so every field below
                            // is read before the next reply is handled.
                            wdsearch.SetResponse(response);

                            // Later replies from a MAC already seen are skipped.
                            if (!searchDeviceId.Contains(wdsearch.MacAddress))
                            {
                                searchDeviceId.Add(wdsearch.MacAddress);

                                id = new DeviceId(wdsearch.WDCode, wdsearch.MacAddress);

                                groupId = null;

                                connectionInfo = new ConnectionInfo();
                                connectionInfo.Ethernet = new EthernetOptions();
                                connectionInfo.Ethernet.InterfaceIpAddress = options.LocalIp;
                                connectionInfo.Ethernet.Dhcp = wdsearch.Dhcp;
                                connectionInfo.Ethernet.MacAddress = wdsearch.MacAddress;
                                connectionInfo.Ethernet.IpAddress = wdsearch.IpAddress;
                                connectionInfo.Ethernet.SubnetMask = wdsearch.SubnetMask;
                                connectionInfo.Ethernet.Gateway = wdsearch.Gateway;
                                connectionInfo.Ethernet.Port1 = wdsearch.Port1;
                                connectionInfo.Ethernet.Port2 = wdsearch.Port2;
                                connectionInfo.Type = ConnectionInfo.Types.Ether;

                                DeviceStatus status;
                                LeafStatus leafStatus;

                                status = new DeviceStatus();
                                leafStatus = new LeafStatus();

                                //エラー情報は取りあえず「設定なし」に。
                                status.Mode = DeviceStatus.ModeTypes.Undefined;
                                status.Error = DeviceStatus.ErrorTypes.Undefined;
                                status.PushInfo = DeviceStatus.PushInfoTypes.Undefined;
                                status.ToolCtrl = DeviceStatus.ToolCtrlTypes.Undefined;
                                    
                                Device device = DeviceFactory.CreateDevice(id, groupId, wdsearch.UnitName, connectionInfo, wdsearch.Version, "PASSWORD", status, leafStatus);
                                device.WdRawData = wdsearch.WdRawData;
                                devices.Add(device);
                            }
                        }
                    }

                    // Releases the socket so port 9090 can be bound again by a later search.
                    connector.Close();
                }
            }
            return devices;

        }
    }
}
