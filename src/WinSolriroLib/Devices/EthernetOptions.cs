/*
 * Carries one device's Ethernet settings; the [DataMember] properties are what
 * DataContractSerializer, and so DeepCopyHelper, copies. The constructor sets the address strings
 * to empty, but InterfaceIpAddress starts null.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Solriro.Devices
{
    [Serializable]
    [DataContract]
    public class EthernetOptions
    {
        public EthernetOptions()
        {
            this.MacAddress = string.Empty;
            this.IpAddress = string.Empty;
            this.SubnetMask = string.Empty;
            this.Gateway = string.Empty;
        }

        [DataMember]
        public string InterfaceIpAddress { get; set; }

        /// <summary>
        /// TcpConnector.Open connects to this address on Port1.
        /// </summary>
        [DataMember]
        public string IpAddress { get; set; }

        /// <summary>
        /// Only code in this assembly can set the MAC address.
        /// </summary>
        [DataMember]
        public string MacAddress { get; internal set; }

        [DataMember]
        public string SubnetMask { get; set; }

        /// <summary>
        /// ゲートウェー
        /// </summary>
        [Description("ここにStringValueの説明を書きます。")]
        [DataMember]
        public string Gateway { get; set; }

        /// <summary>
        /// DHCPの有効無効設定
        /// </summary>
        [Browsable(false)]
        [DataMember]
        public DhcpMode Dhcp { get; set; }

        /// <summary>
        /// socket状態監視のポート番号
        /// </summary>
        [DataMember]
        public ushort Port1 { get; set; }

        /// <summary>
        /// socket通信関連のポート番号
        /// </summary>
        [DataMember]
        public ushort Port2 { get; set; }

        /// <summary>
        /// Values match the DHCP byte of a search reply, which WdSearchCommand.Dhcp casts directly
        /// to this type.
        /// </summary>
        public enum DhcpMode : byte
        {
            NotSupported = 0x00,
            Enabled = 0x01,
            Disabled = 0x02,

        }
    }
}
