/*
 * Builds a read request for one unit, addressed by MAC, and turns that unit's reply into its
 * network settings and serial-port settings. The constructor fills a fixed request once, and
 * GetBytes turns it into bytes. ValidResponse checks the first two reply bytes. SetResponse walks
 * the reply with a single running offset, reading one-byte length prefixes, single bytes and
 * multi-byte numbers in BitConverter's byte order. Every public property reads only from the
 * parsed result, so they are meaningful only after SetResponse has run.
 */
using System;
using static Solriro.Devices.EthernetOptions;
using Solriro.Utility;

namespace Solriro.Commands
{
    public class WdCommReadCommandCom5 : WdCommand
    {
        /// <summary>
        /// Request layout in send order: three header bytes, the MAC bytes, then unitVer as two
        /// bytes.
        /// </summary>
        protected struct TWdCommReadCommand
        {
            public TWdHeader wdHeader;
            public byte[] macAddress;

            // ver1.3 or later
            public ushort unitVer;
        }

        /// <summary>
        /// Reply fields, declared in the same order in which SetResponse reads them from the
        /// buffer.
        /// </summary>
        protected struct TWdCommReadResult
        {
            public TWdHeader wdHeader;
            public byte[] macAddress;
            public byte[] unitName;
            public byte[] password;
            public byte dhcp;
            public uint ipAddress;
            public uint subnetMask;
            public uint gateway;
            public TWdNetBase com1;
            public TWdNetMode com2;
        }

        /// <summary>
        /// First port block; SetResponse reads all of its fields from every reply that is long
        /// enough.
        /// </summary>
        public struct TWdNetBase
        {
            public ComMode comMode;			// Mode(1Byte)
            public ConnectionType clientConnection;	// Connection point (1Byte)
            public ushort listenPort;         // Listen port No. (2Byte)
            // "This unit" listen port No

            public ushort disconnectTimeForServer;		// TCP disconnection timer (2Byte)

            public uint ipAddressForDevice;		// Destination IP address for a device (4Byte)
            public ushort portForDevice;		// Destination port No. for a device (2Byte)

            public ushort sourcePort;			// Transmitting source port No (2Byte)
            public ushort disconnectTimeForClient;		// TCP disconnection timer for client (2Byte)
            public ushort retryInterval;		// Retry interval (2Byte)

            // Following is WLS-CM(ver.3.3+) and WLT-CM(ver1.0+)
            public WdCommReadCommand.ComSpeed comSpeed;			// Communication rate
            /// <summary>
            /// When the reply carries zero here, parsing stops and com2 is not read.
            /// </summary>
            public byte cmdVer;         // version of this command struct
        }

        /// <summary>
        /// Second port block, filled only when com1.cmdVer is nonzero; otherwise it keeps whatever
        /// values it already held.
        /// </summary>
        public struct TWdNetMode
        {
            public ushort recvTimeout;		                                // Receive timeout (2Byte)
            public ushort termCheckTime;		                            // Terminal confirmation time (2Byte)
            public WdCommReadCommand.TerminationCode comTermCode;		    // COM termination code (1Byte)
            public WdCommReadCommand.TerminationCode genTermCode;		    // GENE termination code (1Byte)
            public ReceiveTimeoutAnswer doAnswerRcvTmo;	                    // Answer when receive timeout occurs (1Byte)
            /// <summary>
            /// Preceded in the reply by a one-byte length, so it holds at most 255 bytes.
            /// </summary>
            public byte[] answerRcvTmoData;	                                // Answer for receive timeout
            public byte telnet;			                                    // Telnet server function (1Byte)
        }

        // モード
        public enum ComMode
        {
            /// <summary>
            /// Values are cast straight from a reply byte, so a byte other than these four gives an
            /// unnamed ComMode value rather than an error.
            /// </summary>
            ComLink_Tcp = 0,
            GeneCom_Tcp = 1,
            ComLink_Udp = 128,
            GeneCom_Udp = 129,
        }

        // 接続方法
        public enum ConnectionType
        {
            /// <summary>
            /// Also cast from a raw reply byte without a range check.
            /// </summary>
            Server = 0,
            Client = 1,
            Unicast = 128,
            Multicast = 129,
        }

        // Answer for receive timeout
        public enum ReceiveTimeoutAnswer
        {
            NoneRespond = 0,
            Respond = 1,
        }

        /// <summary>
        /// wdCommand is set once by the constructor; wdResult is overwritten field by field on each
        /// SetResponse call.
        /// </summary>
        private TWdCommReadCommand wdCommand;
        private TWdCommReadResult wdResult;

        public WdCommReadCommandCom5(string macAddr)
        {
            this.wdCommand.wdHeader.header = WDCOMMAND_HEAD;
            this.wdCommand.wdHeader.command = WdCommandCode.SetReadV101;
            this.wdCommand.wdHeader.extended = 0x00;

            // ConvMacAddr fills the array through ref, and GetBytes copies its whole Length, so
            // the request size follows the length it produces.
            EthernetCommon.ConvMacAddr(macAddr, ref this.wdCommand.macAddress, 0);

            // ver1.3 or later
            this.wdCommand.unitVer = 0x0000;
        }

        /// <summary>
        /// Raw third byte of the reply header; it is zero until SetResponse runs.
        /// </summary>
        public byte WdErrorCode
        {
            get
            {
                return this.wdResult.wdHeader.extended;
            }
        }

        public string MacAddress
        {
            get
            {
                return EthernetCommon.ConvMacAddr(this.wdResult.macAddress);
            }
        }

        public string UnitName
        {
            get
            {
                // Before SetResponse, unitName is null and reading its Length throws
                // NullReferenceException; after a reply with a zero length prefix, the array is
                // empty.
                return EthernetCommon.GetString(this.wdResult.unitName, 0, this.wdResult.unitName.Length);
            }
        }

        public string Password
        {
            get
            {
                return EthernetCommon.GetString(this.wdResult.password, 0, this.wdResult.password.Length);
            }
        }

        public DhcpMode Dhcp
        {
            get
            {
                // Raw byte cast with no range check.
                return (DhcpMode)this.wdResult.dhcp;
            }
        }

        public string IpAddress 
        {
            get
            {
                // The address was read with BitConverter.ToUInt32, so SwapUS32 reverses its byte
                // order before ConvIp formats it; the mask and gateway getters do the same.
                return EthernetCommon.ConvIp(EthernetCommon.SwapUS32(this.wdResult.ipAddress));
            }
        }

        public string SubnetMask
        {
            get
            {
                return EthernetCommon.ConvIp(EthernetCommon.SwapUS32(this.wdResult.subnetMask));
            }
        }

        public string Gateway
        {
            get
            {
                return EthernetCommon.ConvIp(EthernetCommon.SwapUS32(this.wdResult.gateway));
            }
        }

        public TWdNetBase Com1
        {
            get
            {
                return this.wdResult.com1;
            }
        }

        public TWdNetMode Com2
        {
            get
            {
                return this.wdResult.com2;
            }
        }


        /// <summary>
        /// Only the header byte and the reply command byte 0xD2 are checked; an array shorter than
        /// two bytes throws IndexOutOfRangeException.
        /// </summary>
        public override bool ValidResponse(byte[] response)
        {
            if ((response[0] != WDCOMMAND_HEAD) ||
                (response[1] != 0xD2))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// コマンドをバイト配列文字列として返す。
        /// </summary>
        public override byte[] GetBytes()
        {
            // Fields are written into a scratch buffer of maximum size, and Array.Resize then
            // trims it to pos bytes.
            byte[] buffer = new byte[WDCOMMAND_MAX_LENGTH];
            int pos = 0;

            buffer[pos++] = this.wdCommand.wdHeader.header;
            buffer[pos++] = (byte)this.wdCommand.wdHeader.command;
            buffer[pos++] = this.wdCommand.wdHeader.extended;

            Array.Copy(this.wdCommand.macAddress, 0, buffer, pos, this.wdCommand.macAddress.Length);
            pos += this.wdCommand.macAddress.Length;

            // unitVer goes out as two bytes in BitConverter's byte order.
            byte[] num = System.BitConverter.GetBytes(this.wdCommand.unitVer);
            Array.Copy(num, 0, buffer, pos, num.Length);
            pos += num.Length;

            System.Array.Resize(ref buffer, pos);

            return buffer;
        }

        /// <summary>
        /// 応答を取り込み解析する。
        /// </summary>
        public override void SetResponse(byte[] response)
        {
            // Any exception is swallowed, such as one from reading past the end of a short reply;
            // fields parsed before the failure keep their new values, and the rest keep their old
            // ones.
            try
            {
                int pos = 0;
                this.wdResult.wdHeader.header = response[pos++];
                // Masking with ~0x80 clears the high bit of the reply command byte; for example,
                // 0xD2 becomes 0x52.
                this.wdResult.wdHeader.command = (WdCommandCode)(response[pos++] & ~0x80);
                this.wdResult.wdHeader.extended = response[pos++];
                // The reply MAC is always taken as six bytes, whatever length the request used.
                this.wdResult.macAddress = new byte[6];
                Array.Copy(response, pos, this.wdResult.macAddress, 0, this.wdResult.macAddress.Length);
                pos += this.wdResult.macAddress.Length;

                // One length byte, then that many name bytes; a length of zero gives an empty
                // array and no bytes are skipped.
                byte len = response[pos++];

                this.wdResult.unitName = new byte[len];
                Array.Copy(response, pos, this.wdResult.unitName, 0, len);
                pos += len;

                // Password uses the same one-byte length prefix.
                len = response[pos++];

                this.wdResult.password = new byte[len];
                Array.Copy(response, pos, this.wdResult.password, 0, len);
                pos += len;

                this.wdResult.dhcp = response[pos++];
                // The three addresses are stored in BitConverter order, and the getters swap them
                // for display.
                this.wdResult.ipAddress = BitConverter.ToUInt32(response, pos);
                pos += 4;

                this.wdResult.subnetMask = BitConverter.ToUInt32(response, pos);
                pos += 4;

                this.wdResult.gateway = BitConverter.ToUInt32(response, pos);
                pos += 4;

                // Each pos step equals the width of the field just read; com1 takes 20 bytes from
                // here through cmdVer.
                this.wdResult.com1.comMode = (ComMode)response[pos++];
                this.wdResult.com1.clientConnection = (ConnectionType)response[pos++];
                this.wdResult.com1.listenPort = BitConverter.ToUInt16(response, pos);
                pos += 2;

                this.wdResult.com1.disconnectTimeForServer = BitConverter.ToUInt16(response, pos);
                pos += 2;

                this.wdResult.com1.ipAddressForDevice = BitConverter.ToUInt32(response, pos);
                pos += 4;

                this.wdResult.com1.portForDevice = BitConverter.ToUInt16(response, pos);
                pos += 2;

                this.wdResult.com1.sourcePort = BitConverter.ToUInt16(response, pos);
                pos += 2;

                this.wdResult.com1.disconnectTimeForClient = BitConverter.ToUInt16(response, pos);
                pos += 2;

                this.wdResult.com1.retryInterval = BitConverter.ToUInt16(response, pos);
                pos += 2;

                // The last two single bytes of com1; cmdVer decides whether a com2 block follows.
                this.wdResult.com1.comSpeed = (WdCommReadCommand.ComSpeed)(response[pos++]);
                this.wdResult.com1.cmdVer = response[pos++];
                
                if (wdResult.com1.cmdVer != 0x00)
                {
                    this.wdResult.com2.recvTimeout = System.BitConverter.ToUInt16(response, pos);
                    pos += 2;

                    this.wdResult.com2.termCheckTime = System.BitConverter.ToUInt16(response, pos);
                    pos += 2;

                    this.wdResult.com2.comTermCode = (WdCommReadCommand.TerminationCode)(response[pos++]);
                    this.wdResult.com2.genTermCode = (WdCommReadCommand.TerminationCode)(response[pos++]);
                    this.wdResult.com2.doAnswerRcvTmo = (ReceiveTimeoutAnswer)(response[pos++]);

                    // Timeout answer data is length-prefixed like the name and password; telnet is
                    // the final byte read.
                    len = response[pos++];
                    this.wdResult.com2.answerRcvTmoData = new byte[len];
                    Array.Copy(response, pos, this.wdResult.com2.answerRcvTmoData, 0, len);
                    pos += len;

                    this.wdResult.com2.telnet = response[pos++];
                }
            }
            catch (Exception) { }
        }
    }
}
