/*
 * Describes how a device is reached: a connection type, Ethernet settings, and a virtual COM port
 * name.
 */
using System;

namespace Solriro.Devices
{
    [Serializable]
    public class ConnectionInfo
    {
        [Flags]
        public enum Types
        {
            Ether = 0x00,
            USB = 0x01,
            VirtualCom = 0x02,
            RS232C = 0x03,
        }

        public Types Type { get; set; }

        public EthernetOptions Ethernet { get; set; }

        public string VirtualComName { get; set; }
    }
}
