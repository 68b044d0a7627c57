/*
 * Builds the request that changes a device's DHCP mode, addresses and ports, and reads the result
 * code from the reply. The constructor converts every argument into wire form once. GetBytes lays
 * the fields out in a fixed order, sized to the actual name and password lengths. SetResponse
 * keeps only the reply header, whose extended byte becomes WdErrorCode.
 */
using System;
using System.Text;
using System.Net.Sockets;

namespace Solriro.Commands
{
    /// <summary>
    /// IPアドレス変更コマンドのクラス
    /// </summary>
    public class WdIpSettingCommand : WdCommand
    {
        /// <summary>
        /// コマンド
        /// </summary>
        protected struct TWdIpSettingCommand
        {
            /// <summary>
            /// コマンドのヘッダー部
            /// </summary>
            public TWdHeader wdHeader;
            /// <summary>
            /// 対象となるMAC
            /// </summary>
            public byte[] macAddress;
            /// <summary>
            /// ログイン時に使用するユーザー名
            /// </summary>
            public byte[] userName;
            /// <summary>
            /// ログイン時に使用するパスワード
            /// </summary>
            public byte[] password;
            /// <summary>
            /// 変更対象とするDHCP
            /// </summary>
            public byte dhcp;
            /// <summary>
            /// 変更対象とするIpAddress
            /// </summary>
            public UInt32 ipAddress;
            /// <summary>
            /// 変更対象とするSubnetMask
            /// </summary>
            public UInt32 subnetMask;
            /// <summary>
            /// 変更対象とするGateway
            /// </summary>
            public UInt32 gateway;
            /// <summary>
            /// 変更対象とするPort1
            /// </summary>
            public UInt16 port1;
            /// <summary>
            /// 変更対象とするPort2
            /// </summary>
            public UInt16 port2;
        }

        /// <summary>
        /// 結果
        /// </summary>
        protected struct TWdIpSettingResult
        {
            public TWdHeader wdHeader;
        }

        private TWdIpSettingCommand wdCommand;

        private TWdIpSettingResult wdResult;

        public WdIpSettingCommand(String macAddress,
                                    String userName,
                                    String password,
                                    byte dhcp,
                                    String ipAddress,
                                    String subnetMask,
                                    String gateway,
                                    UInt16 port1,
                                    UInt16 port2)
        {
            wdCommand.wdHeader.header = WDCOMMAND_HEAD;
            wdCommand.wdHeader.command = WdCommandCode.Ip;
            wdCommand.wdHeader.extended = 0;

            byte[] macSettingData = null;

            // macSettingData starts as null, so ConvMacAddr allocates a fresh 6-byte array. A MAC
            // string shorter than 17 characters throws here.
            EthernetCommon.ConvMacAddr(macAddress, ref macSettingData, 0);
            wdCommand.macAddress = macSettingData;
            // A null user name or password becomes an empty array, which GetBytes sends as a zero
            // length byte.
            wdCommand.userName = EthernetCommon.GetBytes(userName);
            wdCommand.password = EthernetCommon.GetBytes(password);

            wdCommand.dhcp = dhcp;
            wdCommand.ipAddress = EthernetCommon.SwapUS32(EthernetCommon.ConvIp(ipAddress));
            wdCommand.subnetMask = EthernetCommon.SwapUS32(EthernetCommon.ConvIp(subnetMask));
            wdCommand.gateway = EthernetCommon.SwapUS32(EthernetCommon.ConvIp(gateway));
            // Ports are swapped so they go out most significant byte first: 9090 (0x2382) is sent
            // as 23 82.
            wdCommand.port1 = EthernetCommon.SwapUS16(port1);
            wdCommand.port2 = EthernetCommon.SwapUS16(port2);
        }

        #region プロパティ
        /// <summary>
        /// 結果コード
        /// </summary>
        public WdError WdErrorCode
        {
            get
            {
                return (WdError)wdResult.wdHeader.extended;
            }
        }

        #endregion

        //基本動作メソッド -------------------------------------------------------------------

        /// <summary>
        /// 受け取ったデータが正しいか判定が可能
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public override bool ValidResponse(byte[] response)
        {
            if ((response == null) || (response.Length < WDCOMMAND_HEADER_LENGTH))
            {
                return false;
            }
            // Only the header is checked, with 0xc1 as the required command byte.
            if ((response[0] != WDCOMMAND_HEAD) || (response[1] != 0xc1))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// コマンドのbyte配列を返す。
        /// </summary>
        /// <returns>コマンドのbyte配列</returns>
        public override byte[] GetBytes()
        {
            //命令バイト数(text+rlen値)
            //送信するEthernetデータの長さまでは保障しない。
            //ここでは、多めに見積もる。（最大バイト数)
            byte[] Data = new byte[WDCOMMAND_MAX_LENGTH];

            int offset = 0;

            // Layout: 3 header bytes, 6 MAC bytes, the length-prefixed user name and password, the
            // DHCP byte, three 4-byte addresses and two 2-byte ports. That is 28 + u + p bytes, so
            // a 5-byte name and a 4-byte password give 37.
            Data[offset++] = wdCommand.wdHeader.header;
            Data[offset++] = (byte)wdCommand.wdHeader.command;
            Data[offset++] = wdCommand.wdHeader.extended;

            Array.Copy(wdCommand.macAddress, 0, Data, offset, 6);
            offset += 6;

            // Each string is preceded by its encoded byte count, which is how the device finds the
            // fields that follow.
            Data[offset++] = (byte)wdCommand.userName.Length;
            Array.Copy(wdCommand.userName, 0, Data, offset, wdCommand.userName.Length);
            offset += wdCommand.userName.Length;

            Data[offset++] = (byte)wdCommand.password.Length;
            Array.Copy(wdCommand.password, 0, Data, offset, wdCommand.password.Length);
            offset += wdCommand.password.Length;

            Data[offset++] = wdCommand.dhcp;

            byte[] data = BitConverter.GetBytes(wdCommand.ipAddress);
            Array.Copy(data, 0, Data, offset, data.Length);
            offset += data.Length;

            data = BitConverter.GetBytes(wdCommand.subnetMask);
            Array.Copy(data, 0, Data, offset, data.Length);
            offset += data.Length;

            data = BitConverter.GetBytes(wdCommand.gateway);
            Array.Copy(data, 0, Data, offset, data.Length);
            offset += data.Length;

            data = BitConverter.GetBytes(wdCommand.port1);
            Array.Copy(data, 0, Data, offset, data.Length);
            offset += data.Length;

            data = BitConverter.GetBytes(wdCommand.port2);
            Array.Copy(data, 0, Data, offset, data.Length);
            offset += data.Length;

            // Trims the oversized buffer to the bytes actually written.
            Array.Resize(ref Data, offset);
            return Data;
        }

        public override void SetResponse(byte[] response)
        {
            // Only the header is kept, and bytes 0 to 2 are read without a length check.
            wdResult.wdHeader.header = response[0];
            wdResult.wdHeader.command = (WdCommandCode)response[1];
            wdResult.wdHeader.extended = response[2];
        }

    }
}
