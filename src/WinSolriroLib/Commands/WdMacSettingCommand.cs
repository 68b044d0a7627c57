/*
 * Builds the request that replaces a device's MAC address, naming the device by its current MAC
 * and supplying a user name and password. It also reads the result code from the reply header. The
 * constructor converts all arguments once, GetBytes writes them in a fixed order, and SetResponse
 * keeps only the header for WdErrorCode.
 */
using System;
using System.Text;
using System.Net.Sockets;

namespace Solriro.Commands
{
    /// <summary>
    /// MACアドレス変更コマンド（UDP）のクラス
    /// </summary>
    public class WdMacSettingCommand : WdCommand
    {
        /// <summary>
        /// コマンド
        /// </summary>
        protected struct TWdMacSettingCommand
        {
            /// <summary>
            /// コマンドのヘッダー部
            /// </summary>
            public TWdHeader wdHeader;
            /// <summary>
            /// 対象となるMAC
            /// </summary>
            public byte[] oldMacAddress;
            /// <summary>
            /// ログイン時に使用するユーザー名
            /// </summary>
            public byte[] userName;
            /// <summary>
            /// ログイン時に使用するパスワード
            /// </summary>
            public byte[] password;
            /// <summary>
            /// 変更対象とするMAC
            /// </summary>
            public byte[] newMacAddress;
            /// <summary>
            /// ロット番号
            /// </summary>
            public byte[] lotNumber;
        }

        /// <summary>
        /// 結果
        /// </summary>
        protected struct TWdMacSettingResult
        {
            public TWdHeader wdHeader;
        }

        private TWdMacSettingCommand wdCommand;

        private TWdMacSettingResult wdResult;

        public WdMacSettingCommand(String oldMacAddress,
                                    String userName,
                                    String password,
                                    String newMacAddress,
                                    String lotNumber)
        {
            wdCommand.wdHeader.header = WDCOMMAND_HEAD;
            wdCommand.wdHeader.command = WdCommandCode.Mac;
            wdCommand.wdHeader.extended = 0;

            byte[] macSettingData = null;

            EthernetCommon.ConvMacAddr(oldMacAddress, ref macSettingData, 0);
            wdCommand.oldMacAddress = macSettingData;
            wdCommand.userName = EthernetCommon.GetBytes(userName);
            wdCommand.password = EthernetCommon.GetBytes(password);
            // Array.Resize leaves an array that already has the requested length in place. Without
            // this reset, converting the new MAC would overwrite the old MAC array stored above.
            macSettingData = null;
            EthernetCommon.ConvMacAddr(newMacAddress, ref macSettingData, 0);
            wdCommand.newMacAddress = macSettingData;
            // A null lot number becomes an empty array and is sent as eight zero bytes.
            wdCommand.lotNumber = EthernetCommon.GetBytes(lotNumber);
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
            // 0xc2 is the command byte this reply must carry.
            if ((response[0] != WDCOMMAND_HEAD) || (response[1] != 0xc2))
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

            Data[offset++] = wdCommand.wdHeader.header;
            Data[offset++] = (byte)wdCommand.wdHeader.command;
            Data[offset++] = wdCommand.wdHeader.extended;

            // Layout: 3 header bytes, the current MAC, the length-prefixed user name and password,
            // the new MAC and an 8-byte lot field. That is 25 + u + p bytes in total.
            Array.Copy(wdCommand.oldMacAddress, 0, Data, offset, 6);
            offset += 6;

            Data[offset++] = (byte)wdCommand.userName.Length;
            Array.Copy(wdCommand.userName, 0, Data, offset, wdCommand.userName.Length);
            offset += wdCommand.userName.Length;

            Data[offset++] = (byte)wdCommand.password.Length;
            Array.Copy(wdCommand.password, 0, Data, offset, wdCommand.password.Length);
            offset += wdCommand.password.Length;

            Array.Copy(wdCommand.newMacAddress, 0, Data, offset, 6);
            offset += 6;

            // The lot field is always 8 bytes. A longer lot number is cut to 8, and a shorter one
            // is padded by the zeros of the fresh buffer, so "AB12" is sent as 41 42 31 32 00 00
            // 00 00.
            Array.Copy(wdCommand.lotNumber, 0, Data, offset, Math.Min(wdCommand.lotNumber.Length, 8));
            offset += 8;

            Array.Resize(ref Data, offset);
            return Data;
        }

        public override void SetResponse(byte[] response)
        {
            // Only the header is kept, and its extended byte becomes WdErrorCode.
            wdResult.wdHeader.header = response[0];
            wdResult.wdHeader.command = (WdCommandCode)response[1];
            wdResult.wdHeader.extended = response[2];
        }
    }
}
