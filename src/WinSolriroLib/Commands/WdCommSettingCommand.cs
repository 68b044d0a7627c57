/*
 * Builds a write command that carries a unit's name, password, DHCP flag, IPv4 addresses and two
 * serial-port blocks, and reads the unit's header-only reply. The constructor does every
 * conversion up front: the MAC through ConvMacAddr, the strings through GetBytes, and each dotted
 * address through ConvIp and then SwapUS32. GetBytes then only copies these values into one
 * buffer. ValidResponse and SetResponse look only at the reply header.
 */
using System;

namespace Solriro.Commands
{
    public class WdCommSettingCommand : WdCommand
    {
        /// <summary>
        /// Request fields in send order; com1 and com2 share the TWdCom layout, which is written
        /// twice.
        /// </summary>
        protected struct TWdCommSettingCommand
        {
            public TWdHeader wdHeader;
            public byte[] macAddress;
            public byte[] unitName;
            public byte[] password;
            public byte dhcp;
            public uint ipAddress;
            public uint subnetMask;
            public uint gateway;
            public TWdCom com1;
            public TWdCom com2;
        }

        /// <summary>
        /// The reply carries only a header; the outcome is in its extended byte.
        /// </summary>
        protected struct TWdCommSettingResult
        {
            public TWdHeader wdHeader;
        }

        /// <summary>
        /// Settings for one port; GetBytes writes 26 bytes for each instance, in a fixed order.
        /// </summary>
        public struct TWdCom
        {
            /* Constructor */
            public TWdCom
                (
                ComMode comMode,
                byte clientConnection,
                ushort listenPort,
                ushort disconnectTimeForServer,
                uint ipAddressForDevice,
                ushort portForDevice,
                ushort sourcePort,
                ushort disconnectTimeForClient,
                ushort retryInterval,
                ComSpeed comSpeed,
                uint determinationTime,
                byte checkedData,
                BiginningCode biginningCode,
                TerminationCode terminationCode,
                FlowControl flowControl,
                ushort receiveTimeout
                )
            {
                this.comMode = comMode;
                this.clientConnection = clientConnection;
                this.listenPort = listenPort;
                this.disconnectTimeForServer = disconnectTimeForServer;
                this.ipAddressForDevice = ipAddressForDevice;
                this.portForDevice = portForDevice;
                this.sourcePort = sourcePort;
                this.disconnectTimeForClient = disconnectTimeForClient;
                this.retryInterval = retryInterval;
                this.comSpeed = comSpeed;
                this.determinationTime = determinationTime;
                this.checkedData = checkedData;
                this.biginningCode = biginningCode;
                this.terminationCode = terminationCode;
                this.flowControl = flowControl;
                this.receiveTimeout = receiveTimeout;
            }
            public ComMode comMode; //Communication mode
            /// <summary>
            /// A plain byte rather than an enum, written to the wire as it is.
            /// </summary>
            public byte clientConnection; //Method of connection
            public ushort listenPort; //Listen Port No.
            public ushort disconnectTimeForServer;  //TCP disconnect time of the server
            public uint ipAddressForDevice; //Destination IP address of device
            public ushort portForDevice; //Destination Port No. of device
            public ushort sourcePort; //Transmission origin Port No.
            public ushort disconnectTimeForClient;  //TCP disconnect time of the client
            public ushort retryInterval;    //Retry Interval
            public ComSpeed comSpeed; //Communication speed
            public uint determinationTime; //Reserve
            public byte checkedData;    //Presence of check data
            public BiginningCode biginningCode; //Beginning Code
            public TerminationCode terminationCode; //Terminating Code
            public FlowControl flowControl; //Flow Control
            public ushort receiveTimeout; //Reception Timeout
        }

        // 通信速度
        public enum ComSpeed
        {
            /// <summary>
            /// Numbers are the codes sent, not ordered by rate: 115200 is 0 and 9600 is 1.
            /// </summary>
            br115200 = 0,
            br9600 = 1,
            br2400 = 2,
            br4800 = 3,
            br19200 = 4,
            br38400 = 5,
            br57600 = 6,
        }

        // フロー制御
        public enum FlowControl
        {
            /// <summary>
            /// Written to the wire as a single byte, the enum's number.
            /// </summary>
            Xon_Xoff = 0,
            Hardware = 1,
            None = 2,
        }

        // 開始文字
        public enum BiginningCode
        {
            STX = 0,
            NoneSTX = 1,
        }

        // 終端文字
        // Terminating code
        public enum TerminationCode
        {
            CR = 0,
            CR_LF = 1,
            None = 2,
        }

        // 通信
        public enum ComMode
        {
            /// <summary>
            /// Cast to one byte in the port block: 0 for TCP, 1 for UDP.
            /// </summary>
            TCP = 0,
            UDP = 1,
        }

        /// <summary>
        /// wdCommand holds the converted request; wdResult holds only the reply header.
        /// </summary>
        private TWdCommSettingCommand wdCommand;
        private TWdCommSettingResult wdResult;

        /// <summary>
        /// コマンド情報を初期化する
        /// </summary>
        public WdCommSettingCommand
                (
                string macAddress,
                string unitName,
                string password,
                byte dhcp,
                string ipAddress,
                string subnetMask,
                string gateway,
                TWdCom com1,
                TWdCom com2
                )
        {
            // Header command is SetWrite, and the extended byte is sent as zero.
            this.wdCommand.wdHeader.header = WDCOMMAND_HEAD;
            this.wdCommand.wdHeader.command = WdCommandCode.SetWrite;
            this.wdCommand.wdHeader.extended = 0x00;

            // ConvMacAddr fills bMac through ref; GetBytes copies exactly six bytes from it, so it
            // must hold at least six.
            byte[] bMac = null;
            EthernetCommon.ConvMacAddr(macAddress, ref bMac, 0);
            this.wdCommand.macAddress = bMac;
            // Their lengths are later sent as (byte)Length, so only arrays of up to 255 bytes are
            // announced correctly; for example, a 300-byte name would be prefixed as 44.
            this.wdCommand.unitName = EthernetCommon.GetBytes(unitName);
            
            this.wdCommand.password = EthernetCommon.GetBytes(password);
            this.wdCommand.dhcp = dhcp;
            // ConvIp gives a uint, SwapUS32 reverses its bytes, and GetBytes later writes it in
            // BitConverter order; the read command's getters undo this with the same swap.
            this.wdCommand.ipAddress = EthernetCommon.SwapUS32(EthernetCommon.ConvIp(ipAddress));
            this.wdCommand.subnetMask = EthernetCommon.SwapUS32(EthernetCommon.ConvIp(subnetMask));
            this.wdCommand.gateway = EthernetCommon.SwapUS32(EthernetCommon.ConvIp(gateway));
            this.wdCommand.com1 = com1;
            this.wdCommand.com2 = com2;
        }

        /// <summary>
        /// Raw third reply byte; zero until SetResponse runs.
        /// </summary>
        public byte WdErrorCode
        {
            get
            {
                return this.wdResult.wdHeader.extended;
            }
        }

        /// <summary>
        /// Accepts only the header byte followed by reply command 0xD1; an array shorter than two
        /// bytes throws.
        /// </summary>
        public override bool ValidResponse(byte[] response)
        {
            if ((response[0] != WDCOMMAND_HEAD) ||
                (response[1] != 0xD1)
                )
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// コマンドをバイト配列文字列として返す
        /// </summary>
        public override byte[] GetBytes()
        {
            // Scratch buffer of the maximum size, trimmed at the end; fields that do not fit make
            // Array.Copy or the indexer throw.
            byte[] buffer = new byte[WDCOMMAND_MAX_LENGTH];
            int pos = 0;

            buffer[pos++] = this.wdCommand.wdHeader.header;
            buffer[pos++] = (byte)this.wdCommand.wdHeader.command;
            buffer[pos++] = this.wdCommand.wdHeader.extended;

            // MAC occupies a fixed six bytes after the three header bytes.
            Array.Copy(this.wdCommand.macAddress, 0, buffer, pos, 6);
            pos += 6;

            // One length byte, then the name bytes; an empty name sends only the zero length.
            buffer[pos++] = (byte)this.wdCommand.unitName.Length;
            Array.Copy(this.wdCommand.unitName, 0, buffer, pos, this.wdCommand.unitName.Length);
            pos += this.wdCommand.unitName.Length;

            buffer[pos++] = (byte)this.wdCommand.password.Length;
            Array.Copy(this.wdCommand.password, 0, buffer, pos, this.wdCommand.password.Length);
            pos += this.wdCommand.password.Length;

            // DHCP flag sent as the raw byte passed in.
            buffer[pos++] = this.wdCommand.dhcp;

            // Each of the three addresses is four bytes in BitConverter order, 12 bytes in all.
            byte[] ipBytes = System.BitConverter.GetBytes(this.wdCommand.ipAddress);
            Array.Copy(ipBytes, 0, buffer, pos, ipBytes.Length);
            pos += ipBytes.Length;

            byte[] subBytes = System.BitConverter.GetBytes(this.wdCommand.subnetMask);
            Array.Copy(subBytes, 0, buffer, pos, subBytes.Length);
            pos += subBytes.Length;

            byte[] gateBytes = System.BitConverter.GetBytes(this.wdCommand.gateway);
            Array.Copy(gateBytes, 0, buffer, pos, gateBytes.Length);
            pos += gateBytes.Length;


            // com1 block begins: two single bytes, seven multi-byte numbers, six single bytes,
            // then receiveTimeout, 26 bytes in all.
            buffer[pos++] = (byte)this.wdCommand.com1.comMode;
            buffer[pos++] = this.wdCommand.com1.clientConnection;

            byte[] listenPortBytes = System.BitConverter.GetBytes(this.wdCommand.com1.listenPort);
            Array.Copy(listenPortBytes, 0, buffer, pos, listenPortBytes.Length);
            pos += listenPortBytes.Length;

            byte[] disTmServerBytes = System.BitConverter.GetBytes(this.wdCommand.com1.disconnectTimeForServer);
            Array.Copy(disTmServerBytes, 0, buffer, pos, disTmServerBytes.Length);
            pos += disTmServerBytes.Length;

            byte[] ipAddrDevBytes = System.BitConverter.GetBytes(this.wdCommand.com1.ipAddressForDevice);
            Array.Copy(ipAddrDevBytes, 0, buffer, pos, ipAddrDevBytes.Length);
            pos += ipAddrDevBytes.Length;

            byte[] portDevBytes = System.BitConverter.GetBytes(this.wdCommand.com1.portForDevice);
            Array.Copy(portDevBytes, 0, buffer, pos, portDevBytes.Length);
            pos += portDevBytes.Length;

            byte[] sourcePortBytes = System.BitConverter.GetBytes(this.wdCommand.com1.sourcePort);
            Array.Copy(sourcePortBytes, 0, buffer, pos, sourcePortBytes.Length);
            pos += sourcePortBytes.Length;

            byte[] disTmClientBytes = System.BitConverter.GetBytes(this.wdCommand.com1.disconnectTimeForClient);
            Array.Copy(disTmClientBytes, 0, buffer, pos, disTmClientBytes.Length);
            pos += disTmClientBytes.Length;

            byte[] retryIntervalBytes = System.BitConverter.GetBytes(this.wdCommand.com1.retryInterval);
            Array.Copy(retryIntervalBytes, 0, buffer, pos, retryIntervalBytes.Length);
            pos += retryIntervalBytes.Length;

            // Speed code as one byte, then a reserve byte, then four single-byte settings.
            buffer[pos++] = (byte)this.wdCommand.com1.comSpeed;

            buffer[pos++] = 0x00;   // Reserve

            buffer[pos++] = this.wdCommand.com1.checkedData;
            buffer[pos++] = (byte)this.wdCommand.com1.biginningCode;
            buffer[pos++] = (byte)this.wdCommand.com1.terminationCode;
            buffer[pos++] = (byte)this.wdCommand.com1.flowControl;

            byte[] recvTmBytes = System.BitConverter.GetBytes(this.wdCommand.com1.receiveTimeout);
            Array.Copy(recvTmBytes, 0, buffer, pos, recvTmBytes.Length);
            pos += recvTmBytes.Length;

            // com2 uses the same 26-byte layout as com1 and reuses the same temporary arrays.
            buffer[pos++] = (byte)this.wdCommand.com2.comMode;
            buffer[pos++] = this.wdCommand.com2.clientConnection;
            
            listenPortBytes = System.BitConverter.GetBytes(this.wdCommand.com2.listenPort);
            Array.Copy(listenPortBytes, 0, buffer, pos, listenPortBytes.Length);
            pos += listenPortBytes.Length;

            disTmServerBytes = System.BitConverter.GetBytes(this.wdCommand.com2.disconnectTimeForServer);
            Array.Copy(disTmServerBytes, 0, buffer, pos, disTmServerBytes.Length);
            pos += disTmServerBytes.Length;

            ipAddrDevBytes = System.BitConverter.GetBytes(this.wdCommand.com2.ipAddressForDevice);
            Array.Copy(ipAddrDevBytes, 0, buffer, pos, ipAddrDevBytes.Length);
            pos += ipAddrDevBytes.Length;

            portDevBytes = System.BitConverter.GetBytes(this.wdCommand.com2.portForDevice);
            Array.Copy(portDevBytes, 0, buffer, pos, portDevBytes.Length);
            pos += portDevBytes.Length;

            sourcePortBytes = System.BitConverter.GetBytes(this.wdCommand.com2.sourcePort);
            Array.Copy(sourcePortBytes, 0, buffer, pos, sourcePortBytes.Length);
            pos += sourcePortBytes.Length;

            disTmClientBytes = System.BitConverter.GetBytes(this.wdCommand.com2.disconnectTimeForClient);
            Array.Copy(disTmClientBytes, 0, buffer, pos, disTmClientBytes.Length);
            pos += disTmClientBytes.Length;

            retryIntervalBytes = System.BitConverter.GetBytes(this.wdCommand.com2.retryInterval);
            Array.Copy(retryIntervalBytes, 0, buffer, pos, retryIntervalBytes.Length);
            pos += retryIntervalBytes.Length;

            buffer[pos++] = (byte)this.wdCommand.com2.comSpeed;

            buffer[pos++] = 0x00; // Reserve

            buffer[pos++] = this.wdCommand.com2.checkedData;
            buffer[pos++] = (byte)this.wdCommand.com2.biginningCode;
            buffer[pos++] = (byte)this.wdCommand.com2.terminationCode;
            buffer[pos++] = (byte)this.wdCommand.com2.flowControl;

            recvTmBytes = System.BitConverter.GetBytes(this.wdCommand.com2.receiveTimeout);
            Array.Copy(recvTmBytes, 0, buffer, pos, recvTmBytes.Length);
            pos += recvTmBytes.Length;

            // Final length is 76 plus the name and password lengths; for example, a 2-byte name
            // and a 4-byte password give 82 bytes.
            System.Array.Resize(ref buffer, pos);

            return buffer;
        }

        /// <summary>
        /// 応答を取り込み解析する
        /// </summary>
        public override void SetResponse(byte[] response)
        {
            // Keeps only the three header bytes, with the command byte stored unmasked; a reply
            // shorter than three bytes throws IndexOutOfRangeException, since nothing catches it
            // here.
            this.wdResult.wdHeader.header = response[0];
            this.wdResult.wdHeader.command = (WdCommandCode)response[1];
            this.wdResult.wdHeader.extended = response[2];
        }
    }
}
