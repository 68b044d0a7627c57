/*
 * Queries a unit for its network settings and identity. The constructor fixes a three-byte
 * request, GetBytes emits it, ValidResponse screens replies, and SetResponse unpacks an accepted
 * reply into a private result struct. Every public property reads that struct, so values are only
 * meaningful after SetResponse has run; before then the array-backed fields behind MacAddress and
 * VersionValue are null. Address and port fields are stored as read and converted through
 * EthernetCommon only when a property is read.
 */
using System;

namespace Solriro.Commands
{
    /// <summary>
    /// フレームワークユニットの情報を問い合わせるコマンド
    /// </summary>
    class WdSearchCommand : WdCommand
    {

        protected struct TWdSearchCommand
        {
            public TWdHeader wdHeader;

        }

        /// <summary>
        /// Byte offsets in a reply: header 0–2, dhcp 3, ip 4, mask 8, gateway 12, MAC 16–21,
        /// version 22–23, port1 24, single bytes mode 26 through name length 31, the name from 32,
        /// and port2 directly after the name.
        /// </summary>
        protected struct TWdSearchResult
        {
            public TWdHeader wdHeader;

            public byte dhcp;       // 1
            public uint ipAddress;  // 4
            public uint subnetMask; // 4
            public uint gateway;    // 4
            public byte[] macAddress;   // 6 [0]--[5]
            public byte[] version;      // 2 [0]--[1]
            public ushort port1;         // 2
            public byte mode;       // 1 0=Stop 1=Run 2=Init 3=Hard 4=Soft 5=Test
            public byte wdCode;     // 1
            public byte zero;       // 1
            public byte state;      // 1
            public byte wdSetting;  // 1

            public byte unitNameLength;     // 1

            public string unitName;       // Var
            public ushort port2;
        }



        /// <summary>
        /// WdSearchCommandのコンストラクタ
        /// </summary>
        public WdSearchCommand()
        {
            // The request is only the header, with extended byte 0x00 and no payload.
            this.wdCommand.wdHeader.header = WdCommand.WDCOMMAND_HEAD;
            this.wdCommand.wdHeader.command = WdCommandCode.Search;
            this.wdCommand.wdHeader.extended = 0x00;
        }

        public WdError WdErrorCode
        {
            get
            {
                // Header byte 2 of the reply; a reply that passed ValidResponse always has it at
                // 0, which is WdError.Success.
                return (WdError)this.wdResult.wdHeader.extended;
            }
        }

        public Solriro.Devices.EthernetOptions.DhcpMode Dhcp
        {
            get
            {
                return (Solriro.Devices.EthernetOptions.DhcpMode)wdResult.dhcp;
            }
        }

        public string MacAddress
        {
            get
            {
                return EthernetCommon.ConvMacAddr(wdResult.macAddress);
            }
        }

        /// <summary>
        /// Joins the two version bytes big-endian. When the top nibble of the first byte is zero,
        /// the result is shifted up one nibble so the major digit lands in bits 12–15. Example:
        /// 0x01, 0x23 gives 0x0123, which is shifted to 0x1230.
        /// </summary>
        public ushort VersionValue
        {
            get
            {
                ushort value = wdResult.version[0];
                value <<= 8;
                value |= wdResult.version[1];
                if ((this.wdResult.version[0] & 0xF0) == 0)
                {
                    value <<= 4;
                }
                return value;
            }
        }


        public string Version
        {
            get
            {
                // The top nibble becomes the major part in two hex digits and the low twelve bits
                // the minor part in three, so 0x1230 formats as "01.230".
                ushort x = this.VersionValue;
                int v = (x >> 12) & 0x0F;
                return string.Format("{0}.{1}",
                    v.ToString("X2"),
                    ((x & 0x0FFF).ToString("X3"))
                );
            }
        }

        public string UnitName
        {
            get
            {
                return wdResult.unitName;
            }
        }

        public string IpAddress
        {
            get
            {
                // The raw value from BitConverter is passed through EthernetCommon.SwapUS32 before
                // formatting; the mask and gateway below follow the same path.
                return EthernetCommon.ConvIp(EthernetCommon.SwapUS32(wdResult.ipAddress));
            }
        }

        public string SubnetMask
        {
            get
            {
                return EthernetCommon.ConvIp(EthernetCommon.SwapUS32(wdResult.subnetMask));
            }
        }

        public string Gateway
        {
            get
            {
                return EthernetCommon.ConvIp(EthernetCommon.SwapUS32(wdResult.gateway));
            }
        }

        public ushort Port1
        {
            get
            {
                // Ports likewise go through SwapUS16. Port2 is only updated by a reply that
                // carries two bytes after the name.
                return EthernetCommon.SwapUS16(wdResult.port1);
            }
        }

        public ushort Port2
        {
            get
            {
                return EthernetCommon.SwapUS16(wdResult.port2);
            }
        }

        public WdCommand.ConnectMode Mode
        {
            get
            {
                return (WdCommand.ConnectMode)wdResult.mode;
            }
        }

        public byte WDCode
        {
            get
            {
                return wdResult.wdCode;
            }
        }

        public byte State
        {
            get
            {
                return wdResult.state;
            }
        }

        public byte[] WdRawData
        {
            get;
            private set;
        }

        /// <summary>
        /// ユニット名より前の固定長部分の長さ
        /// </summary>
        private const int SEARCH_RESULT_FIXED_LENGTH = 32;

        public override bool ValidResponse(byte[] response)
        {
            // Accepts only replies that hold all 32 fixed bytes, start with WDCOMMAND_HEAD, 0xC0
            // and a zero status byte, and are long enough for the name length stored at byte 31.
            // For example, a name length of 5 needs at least 37 bytes.
            if (response == null || response.Length < SEARCH_RESULT_FIXED_LENGTH)
            {
                return false;
            }

            if (response[0] != WDCOMMAND_HEAD || response[1] != 0xC0 || response[2] != 0x00)
            {
                return false;
            }

            if (SEARCH_RESULT_FIXED_LENGTH + response[SEARCH_RESULT_FIXED_LENGTH - 1] > response.Length)
            {
                return false;
            }

            return true;
        }

        private TWdSearchCommand wdCommand;
        private TWdSearchResult wdResult;

        public override byte[] GetBytes()
        {
            // Always three bytes: the header fields in order.
            byte[] bytes = new byte[WDCOMMAND_HEADER_LENGTH];

            //構造体をbyte配列に変換する
            bytes[0] = this.wdCommand.wdHeader.header;
            bytes[1] = (byte)this.wdCommand.wdHeader.command;
            bytes[2] = this.wdCommand.wdHeader.extended;

            return bytes;
        }

        public override void SetResponse(byte[] response)
        {
            if (response == null || response.Length < SEARCH_RESULT_FIXED_LENGTH)
            {
                // Unlike ValidResponse, only the fixed length is checked here, so a reply with a
                // different header is still parsed.
                throw new ArgumentException("response");
            }

            // The caller's array itself is kept, not a copy.
            this.WdRawData = response;
            // byte配列(ネットワーク受信)を構造体に変換する

            wdResult.wdHeader.header = response[0];
            wdResult.wdHeader.command = (WdCommandCode)response[1];
            wdResult.wdHeader.extended = response[2];

            wdResult.dhcp = response[3];
            // BitConverter reads these in the machine's byte order; no swapping happens at parse
            // time.
            wdResult.ipAddress = BitConverter.ToUInt32(response, 4);
            wdResult.subnetMask = BitConverter.ToUInt32(response, 8);
            wdResult.gateway = BitConverter.ToUInt32(response, 12);

            wdResult.macAddress = new byte[6];
            Array.Copy(response, 16, wdResult.macAddress, 0, 6);

            wdResult.version = new byte[2];
            Array.Copy(response, 22, wdResult.version, 0, 2);

            wdResult.port1 = BitConverter.ToUInt16(response, 24);
            wdResult.mode = response[26];
            wdResult.wdCode = response[27];
            wdResult.zero = response[28];
            wdResult.state = response[29];

            wdResult.wdSetting = response[30];

            wdResult.unitNameLength = response[31];

            // The name length is clamped to the bytes actually present, so a short reply yields a
            // shorter name instead of a read past the array.
            int nameLength = Math.Min(wdResult.unitNameLength, response.Length - SEARCH_RESULT_FIXED_LENGTH);

            wdResult.unitName = EthernetCommon.GetString(response, SEARCH_RESULT_FIXED_LENGTH, nameLength);

            // Port2 needs two bytes after the name. With a 5-byte name, a 39-byte reply reads it
            // from bytes 37–38, while a 38-byte reply leaves the earlier value.
            if (response.Length > SEARCH_RESULT_FIXED_LENGTH + nameLength + 1)
            {
                wdResult.port2 = BitConverter.ToUInt16(response, SEARCH_RESULT_FIXED_LENGTH + nameLength);
            }
        }
    }
}
