/*
 * Requests and decodes a device's LAN port settings. GetBytes produces a three-byte request
 * containing only the header, and ValidResponse checks a reply's header. SetResponse always stores
 * the reply's header, and parses the body into wdResult only when HasCompleteBody confirms that
 * every field fits. The body holds a MAC, a length-prefixed unit name and password, the network
 * addresses, two 26-byte serial port blocks and a trailing delay byte. Every field after the name
 * is shifted by the two string lengths.
 */
using System;
using System.Text;
using System.Net.Sockets;

namespace Solriro.Commands
{
    //LANポート設定読み出し（UDP）
    public class WdCommReadCommand : WdCommand
    {
        /// <summary>
        /// Each of these enums is cast straight from one reply byte, so an unknown code gives an
        /// unnamed enum value rather than an error.
        /// </summary>
        public enum ComMode
        {
            TCP = 0,
            UDP = 1
        }

        public enum ComSpeed
        {
            /// <summary>
            /// The codes are not in speed order: 0 means 115200 and 1 means 9600.
            /// </summary>
            br115200 = 0,
            br9600 = 1,
            br2400 = 2,
            br4800 = 3,
            br19200 = 4,
            br38400 = 5,
            br57600 = 6,
        }

        public enum FlowControl
        {
            Xon_Xoff = 0,
            Hardware = 1,
            None = 2
        }

        public enum BiginningCode
        {
            STX = 0,
            NoneSTX = 1
        }

        public enum TerminationCode
        {
            CR = 0,
            CR_LF = 1,
            None = 2
        }

        /// <summary>
        /// One serial port block as parsed from the reply. determinationTime takes its value from a
        /// single reply byte.
        /// </summary>
        public struct TWdCom
        {
            public ComMode comMode;
            public byte clientConnection;
            public UInt16 listenPort;
            public UInt16 disconnectTimeForServer;
            public UInt32 ipAddressForDevice;
            public UInt16 portForDevice;
            public UInt16 sourcePort;
            public UInt16 disconnectTimeForClient;
            public UInt16 retryInterval;
            public ComSpeed comSpeed;
            public UInt32 determinationTime;
            public byte checkedData;
            public BiginningCode biginningCode;
            public TerminationCode terminationCode;
            public FlowControl flowControl;
            public UInt16 receiveTimeout;
        }

        protected struct TWdCommReadCommand
        {
            public TWdHeader wdHeader;
        }

        protected struct TWdCommReadResult
        {
            public TWdHeader wdHeader;
            public byte[] macAddress;
            public byte unitNameLength;
            public string unitName;
            public byte passwordLength;
            public string password;
            public byte dhcp;
            public UInt32 ipAddress;
            public UInt32 subnetMask;
            public UInt32 gateway;
            public TWdCom com1;
            public TWdCom com2;
            public byte delay;
        }

        private TWdCommReadCommand wdCommand;
        /// <summary>
        /// Holds the last parsed reply. If a reply's body is incomplete, the body fields keep their
        /// previous values, and macAddress stays null until a complete body has been parsed.
        /// </summary>
        private TWdCommReadResult wdResult;

        public WdCommReadCommand()
        {
            wdCommand.wdHeader.header = WDCOMMAND_HEAD;
            wdCommand.wdHeader.command = WdCommandCode.SetRead;
            wdCommand.wdHeader.extended = 0x00;
        }

        #region プロパティ

        public byte WdErrorCode
        {
            get
            {
                return wdResult.wdHeader.extended;
            }
        }

        public String MacAddress
        {
            get
            {
                // ConvMacAddr indexes the array, so this needs a reply with a complete body to
                // have been parsed first.
                return EthernetCommon.ConvMacAddr(wdResult.macAddress);
            }
        }

        public String UnitName
        {
            get
            {
                return wdResult.unitName;
            }
        }

        public String Password
        {
            get
            {
                return wdResult.password;
            }
        }

        public Devices.EthernetOptions.DhcpMode Dhcp 
        {
            get
            {
                return (Solriro.Devices.EthernetOptions.DhcpMode)wdResult.dhcp;
            }
        }

        public String IpAddress
        {
            get
            {
                return EthernetCommon.ConvIp(EthernetCommon.SwapUS32(wdResult.ipAddress));
            }
        }

        public String SubnetMask
        {
            get
            {
                return EthernetCommon.ConvIp(EthernetCommon.SwapUS32(wdResult.subnetMask));
            }
        }

        public String Gateway
        {
            get
            {
                return EthernetCommon.ConvIp(EthernetCommon.SwapUS32(wdResult.gateway));
            }
        }

        public TWdCom Com1
        {
            get
            {
                return wdResult.com1;
            }
        }

        public TWdCom Com2
        {
            get
            {
                return wdResult.com2;
            }
        }

        public byte Delay
        {
            get
            {
                return wdResult.delay;
            }
        }
        #endregion

        //基本動作メソッド -------------------------------------------------------------------
        public override bool ValidResponse(byte[] response)
        {
            // Only the header is checked here, with 0xd0 as the required command byte. The body
            // length is checked in SetResponse.
            if ((response == null) || (response.Length < WDCOMMAND_HEADER_LENGTH))
            {
                return false;
            }
            if ((response[0] != WDCOMMAND_HEAD) || (response[1] != 0xd0))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Follows the same offsets SetResponse uses. With the name length n at 0x09 and the
        /// password length p at 0x0B + n, the last byte read is at 0x4D + n + p, so a reply needs
        /// 0x4E + n + p bytes. With n = 4 and p = 3 that is 85 bytes.
        /// </summary>
        private static bool HasCompleteBody(byte[] response)
        {
            // Twelve bytes cover the name length at 0x09 and, when the name is empty, the password
            // length at 0x0B.
            if (response.Length < 0x0C)
            {
                return false;
            }
            int nameLength = response[0x09];
            // Makes sure the password length byte at 0x0B + n exists before it is read.
            if (response.Length < 0x0C + nameLength)
            {
                return false;
            }
            int passwordLength = response[0x0B + nameLength];
            return response.Length >= 0x4E + nameLength + passwordLength;
        }

        public override byte[] GetBytes()
        {
            //命令バイト数(text+rlen値)
            byte[] Data = new byte[WDCOMMAND_MAX_LENGTH];
            //送信するEthernetデータの長さまでは保障しない。
            //ここでは、多めに見積もる。（最大バイト数)

            int offset = 0;

            // The request is the header, the command code and the extended byte. The oversized
            // buffer is trimmed to these three bytes below.
            Data[offset++] = wdCommand.wdHeader.header;
            Data[offset++] = (byte)wdCommand.wdHeader.command;
            Data[offset++] = wdCommand.wdHeader.extended;

            Array.Resize(ref Data, offset);
            return Data;
        }

        public override void SetResponse(byte[] response)
        {
            // The header is stored before the body test, so WdErrorCode reflects even a reply
            // whose body is too short.
            wdResult.wdHeader.header = response[0];
            wdResult.wdHeader.command = (WdCommandCode)response[1];
            wdResult.wdHeader.extended = response[2];

            if (!HasCompleteBody(response))
            {
                return;
            }

            wdResult.macAddress = new byte[6];
            // The MAC sits at 0x03 to 0x08, the name starts at 0x0A, and the password length is at
            // 0x0B + n, so byte 0x0A + n is never read.
            Array.Copy(response, 0x03, wdResult.macAddress, 0, 6);
            wdResult.unitNameLength = response[0x09];
            wdResult.unitName = EthernetCommon.GetString(response, 0x0A, wdResult.unitNameLength);
            wdResult.passwordLength = response[0x0B + wdResult.unitNameLength];
            wdResult.password = EthernetCommon.GetString(response, 0x0C + wdResult.unitNameLength, wdResult.passwordLength);
            // offset is n + p, and each later field sits at a fixed position plus this shift. With
            // n = 4 and p = 3, the DHCP byte is at 0x13.
            int offset = wdResult.unitNameLength + wdResult.passwordLength;
            wdResult.dhcp = response[0x0C + offset];

            // Addresses are kept as BitConverter reads them, and the getters apply SwapUS32 before
            // formatting.
            wdResult.ipAddress = BitConverter.ToUInt32(response, 0x0D + offset);
            wdResult.subnetMask = BitConverter.ToUInt32(response, 0x11 + offset);
            wdResult.gateway = BitConverter.ToUInt32(response, 0x15 + offset);

            //com1
            wdResult.com1.comMode = (ComMode)response[0x19 + offset];
            // com1 spans 0x19 to 0x32 after the shift, and com2 repeats the same layout from 0x33
            // to 0x4C. The 16-bit values here are read in host order with no swap.
            wdResult.com1.clientConnection = response[0x1A + offset];
            wdResult.com1.listenPort = BitConverter.ToUInt16(response, 0x1B + offset);
            wdResult.com1.disconnectTimeForServer = BitConverter.ToUInt16(response, 0x1D + offset);
            wdResult.com1.ipAddressForDevice = BitConverter.ToUInt32(response, 0x1F + offset);
            wdResult.com1.portForDevice = BitConverter.ToUInt16(response, 0x23 + offset);
            wdResult.com1.sourcePort = BitConverter.ToUInt16(response, 0x25 + offset);
            wdResult.com1.disconnectTimeForClient = BitConverter.ToUInt16(response, 0x27 + offset);
            wdResult.com1.retryInterval = BitConverter.ToUInt16(response, 0x29 + offset);
            wdResult.com1.comSpeed = (ComSpeed)response[0x2B + offset];
            wdResult.com1.determinationTime = response[0x2C + offset];
            wdResult.com1.checkedData = response[0x2D + offset];
            wdResult.com1.biginningCode = (BiginningCode)response[0x2E + offset];
            wdResult.com1.terminationCode = (TerminationCode)response[0x2F + offset];
            wdResult.com1.flowControl = (FlowControl)response[0x30 + offset];
            wdResult.com1.receiveTimeout = BitConverter.ToUInt16(response, 0x31 + offset);

            //com2
            wdResult.com2.comMode = (ComMode)response[0x33 + offset];
            wdResult.com2.clientConnection = response[0x34 + offset];
            wdResult.com2.listenPort = BitConverter.ToUInt16(response, 0x35 + offset);
            wdResult.com2.disconnectTimeForServer = BitConverter.ToUInt16(response, 0x37 + offset);
            wdResult.com2.ipAddressForDevice = BitConverter.ToUInt32(response, 0x39 + offset);
            wdResult.com2.portForDevice = BitConverter.ToUInt16(response, 0x3D + offset);
            wdResult.com2.sourcePort = BitConverter.ToUInt16(response, 0x3F + offset);
            wdResult.com2.disconnectTimeForClient = BitConverter.ToUInt16(response, 0x41 + offset);
            wdResult.com2.retryInterval = BitConverter.ToUInt16(response, 0x43 + offset);
            wdResult.com2.comSpeed = (ComSpeed)response[0x45 + offset];
            wdResult.com2.determinationTime = response[0x46 + offset];
            wdResult.com2.checkedData = response[0x47 + offset];
            wdResult.com2.biginningCode = (BiginningCode)response[0x48 + offset];
            wdResult.com2.terminationCode = (TerminationCode)response[0x49 + offset];
            wdResult.com2.flowControl = (FlowControl)response[0x4A + offset];
            wdResult.com2.receiveTimeout = BitConverter.ToUInt16(response, 0x4B + offset);

            // The delay byte is the last one read, which matches the length HasCompleteBody
            // requires.
            wdResult.delay = response[0x4D + offset];
        }
    }
}
