/*
 * Entry point that gathers devices from the enabled search methods and sends single WD commands by
 * UDP broadcast. GetDevices appends Ethernet results, then Device Manager results, then mock
 * devices, and times the whole search under one log counter.
 */
using System.Collections.Generic;
using Solriro.Commands;
using Solriro.Devices;
using Solriro.Drivers;

namespace Solriro
{
    public class SolriroManager
    {
        public SolriroManager()
        {
            EtherOptions = new EthernetSearchOptions();
            UsbOptions = new UsbSearchOptions();
            // Mocks are on by default; Device Manager search is off, since an unset bool property
            // is false.
            UseMock = true;
        }
        
        public bool UseMock { get; set;} 

        public EthernetSearchOptions EtherOptions { get; set;}
        public UsbSearchOptions UsbOptions { get; set; }
        
        public bool UseDeviceManagerSearch { get; set; }



        public IList<Device> GetDevices()
        {
            //デバイス管理のサブルーチン

            SolriroLog.CounterStart("検索時間");

            List<Device> devices = new List<Device>();

            // Either Ethernet flag alone starts the search; one EthernetSearch runs and receives
            // the whole options object.
            if (EtherOptions.UseSolriroSearch || EtherOptions.UseConfigWDSearch)
            {
                EthernetSearch ethernetSearch = new EthernetSearch();
                devices.AddRange(ethernetSearch.GetDevices(EtherOptions));
            }

            if (UseDeviceManagerSearch)
            {
                DeviceManagerSearch deviceSearch = new DeviceManagerSearch();
                devices.AddRange(deviceSearch.GetDevices());
            }

            if (UseMock)
            {
                devices.AddRange(DeviceMockManager.GetMockDevices());
            }

            SolriroLog.CounterStop("検索時間");

            return devices;
        }

        public void LoadMocks()
        {
            DeviceMockManager.LoadMocks();
        }

        /// <summary>
        /// WDコマンドをブロードキャストし、最初の正しい応答をコマンドに渡す
        /// </summary>
        /// <param name="command">送信するコマンド</param>
        /// <returns>応答があればtrue</returns>
        public bool SendCommand(WdCommand command)
        {
            UdpConnector connector = new UdpConnector();
            // Binds UDP port 9090 on EtherOptions.LocalIp; if that fails, the method returns false
            // without broadcasting.
            if (!connector.Open(9090, EtherOptions.LocalIp))
            {
                return false;
            }

            connector.Broadcast(command.GetBytes());
            // Collects replies for about one second: ten rounds of a 100 ms sleep followed by a
            // receive.
            for (int i = 0; i < 10; i++)
            {
                System.Threading.Thread.Sleep(100);
                connector.Receive();
            }

            bool received = false;
            foreach (byte[] response in connector.ReceivedData)
            {
                // Replies are tried in the order the connector holds them; the first valid one is
                // parsed and the rest are ignored.
                if (command.ValidResponse(response))
                {
                    command.SetResponse(response);
                    received = true;
                    break;
                }
            }
            connector.Close();
            return received;
        }
    }
}
