/*
 * Defines the serializable device record and a factory that creates it. The constructor stores its
 * arguments and derives two values: Product, looked up by ProductManager from the id's ProductId,
 * and EthernetOptions, taken from connectionInfo.Ethernet. Product carries no DataMember, so it is
 * absent after data-contract deserialization, and MockReflesh looks it up again from DeviceId.
 * LeafStatus has no members.
 */
using System;
using System.Runtime.Serialization;

using static Solriro.Devices.EthernetOptions;

namespace Solriro.Devices
{

    [DataContract]
    [Serializable]
    public class LeafStatus
    {

        public LeafStatus()
        {
        }
    }

    internal class DeviceFactory
    {

        /// <summary>
        /// Only forwards every argument to the Device constructor.
        /// </summary>
        public static Device CreateDevice(DeviceId id, GroupId groupId, string name, ConnectionInfo connectionInfo, string version, string password, DeviceStatus status, LeafStatus leaf)
        {
            return new Device(id, groupId, name, connectionInfo, version, password, status, leaf);
        }

    }

    [DataContract]
    [Serializable]
    public class Device
    {

        public Device(DeviceId id, GroupId groupId, string name, ConnectionInfo connectionInfo, string version, string password, DeviceStatus status, LeafStatus leaf)
        {
            this.DeviceId = id;
            // Product is derived here, not passed in, so it always follows the id's ProductId.
            this.Product = ProductManager.GetProductFrom(id.ProductId);
            this.GroupId = groupId;
            this.Name = name;
            this.ConnectionInfo = connectionInfo;
            // Requires a non-null connectionInfo; EthernetOptions is also stored and serialized on
            // its own.
            this.EthernetOptions = connectionInfo.Ethernet;
            this.FirmwareVersion = version;
            this.Password = password;
            this.Status = status;
            this.LeafStatus = leaf;
        }

        [DataMember()]
        public DeviceId DeviceId { get; protected set; }
        /// <summary>
        /// Not a DataMember, so it is lost on data-contract round trips until MockReflesh runs.
        /// </summary>
        public Product Product { get; protected set; }
        [DataMember()]
        public GroupId GroupId { get; protected set; }
        [DataMember()]
        public string Name { get; protected set; }
        [DataMember()]
        public ConnectionInfo ConnectionInfo { get; protected set; }
        [DataMember()]
        public EthernetOptions EthernetOptions { get; protected set; }
        [DataMember()]
        public string FirmwareVersion { get; protected set; }
        /// <summary>
        /// Password, Status, LeafStatus and WdRawData have public setters; the other properties can
        /// be set only from the class or a subclass.
        /// </summary>
        [DataMember()]
        public string Password { get; set; }
        [DataMember()]
        public DeviceStatus Status { get; set; }
        [DataMember()]
        public LeafStatus LeafStatus { get; set; }
        [DataMember()]
        public byte[] WdRawData { get; set; }

        /// <summary>
        /// DataContract からもらった情報を User Interface の プロパティに割り当てます。
        /// </summary>
        public void MockReflesh()
        {
            // Restores Product after deserialization, using the serialized DeviceId.
            this.Product = ProductManager.GetProductFrom(this.DeviceId.ProductId);
        }

        public override string ToString()
        {
            // A null Product prints an empty product name instead of throwing.
            return "Type :" + DeviceId.Type + ", Name :" + this.Name + ", Product :" + (Product != null ? Product.Name : String.Empty);
        }

    }
}
