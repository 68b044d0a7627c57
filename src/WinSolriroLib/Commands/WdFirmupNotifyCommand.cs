/*
 * Builds a firmware-update notice for one unit, addressed by MAC, that carries a user name,
 * password and file name, and reads the unit's header-only reply. GetBytes writes the three header
 * bytes and six MAC bytes, then each string as a one-byte length followed by its bytes.
 * ValidResponse expects reply command 0xC3. WdErrorCode exposes the reply's third byte as a
 * WdError.
 */
using System;

namespace Solriro.Commands
{
    public class WdFirmupNotifyCommand : WdCommand
    {
        protected struct TWdFirmupNotifyCommand
        {
            public TWdHeader wdHeader;
            public byte[] macAddress;
            public byte[] userName;
            public byte[] password;
            public byte[] fileName;
        }

        protected struct TWdFirmupNotifyResult
        {
            public TWdHeader wdHeader;
        }

        private TWdFirmupNotifyCommand wdCommand;
        private TWdFirmupNotifyResult wdResult;

        public WdFirmupNotifyCommand(string macAddress, string userName, string password, string fileName)
        {
            this.wdCommand.wdHeader.header = WDCOMMAND_HEAD;
            this.wdCommand.wdHeader.command = WdCommandCode.Firm;
            this.wdCommand.wdHeader.extended = 0x00;

            // ConvMacAddr fills bMac through ref; GetBytes takes exactly six bytes from it.
            byte[] bMac = null;
            EthernetCommon.ConvMacAddr(macAddress, ref bMac, 0);
            this.wdCommand.macAddress = bMac;

            this.wdCommand.userName = EthernetCommon.GetBytes(userName);
            this.wdCommand.password = EthernetCommon.GetBytes(password);
            this.wdCommand.fileName = EthernetCommon.GetBytes(fileName);
        }

        /// <summary>
        /// Casts the raw extended byte; it stays zero until SetResponse runs.
        /// </summary>
        public WdError WdErrorCode
        {
            get
            {
                return (WdError)this.wdResult.wdHeader.extended;
            }
        }

        public override bool ValidResponse(byte[] response)
        {
            if ((response[0] != WDCOMMAND_HEAD) ||
                (response[1] != 0xC3))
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
            // Total size is 12 plus the three string lengths; for example, 4, 4 and 8 bytes give
            // 28.
            byte[] buffer = new byte[WDCOMMAND_MAX_LENGTH];
            int pos = 0;

            buffer[pos++] = this.wdCommand.wdHeader.header;
            buffer[pos++] = (byte)this.wdCommand.wdHeader.command;
            buffer[pos++] = this.wdCommand.wdHeader.extended;
            Array.Copy(this.wdCommand.macAddress, 0, buffer, pos, 6);
            pos += 6;
            // Each length prefix is (byte)Length, so a string of more than 255 bytes is announced
            // with a wrapped length.
            buffer[pos++] = (byte)this.wdCommand.userName.Length;
            Array.Copy(this.wdCommand.userName, 0, buffer, pos, this.wdCommand.userName.Length);
            pos += this.wdCommand.userName.Length;
            buffer[pos++] = (byte)this.wdCommand.password.Length;
            Array.Copy(this.wdCommand.password, 0, buffer, pos, this.wdCommand.password.Length);
            pos += this.wdCommand.password.Length;
            buffer[pos++] = (byte)this.wdCommand.fileName.Length;
            Array.Copy(this.wdCommand.fileName, 0, buffer, pos, this.wdCommand.fileName.Length);
            pos += this.wdCommand.fileName.Length;

            Array.Resize(ref buffer, pos);

            return buffer;
        }

        /// <summary>
        /// 応答を取り込み解析する
        /// </summary>
        public override void SetResponse(byte[] response)
        {
            // Stores only the header bytes; a reply shorter than three bytes throws, because
            // nothing catches it here.
            this.wdResult.wdHeader.header = response[0];
            this.wdResult.wdHeader.command = (WdCommandCode)response[1];
            this.wdResult.wdHeader.extended = response[2];
        }
    }
}
