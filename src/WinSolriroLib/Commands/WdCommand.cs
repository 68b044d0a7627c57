/*
 * Defines the frame layout shared by device commands: a three-byte header of lead byte, command
 * code and extended byte, within a 1500-byte maximum. Each subclass builds its request with
 * GetBytes. The caller then checks every reply with ValidResponse before handing an accepted one
 * to SetResponse, which is the order SolriroManager.SendCommand follows.
 */
namespace Solriro.Commands
{
    /// <summary>
    /// デバイスに送信するコマンドの基底クラスです
    /// </summary>
    public abstract class WdCommand : ICommand
    {
        protected const byte WDCOMMAND_HEAD = 0x88;
        /// <summary>
        /// WD-Command最大長
        /// </summary>
        protected const uint WDCOMMAND_MAX_LENGTH = 1500;
        /// <summary>
        /// WD-Command ヘッダ長
        /// </summary>
        protected const uint WDCOMMAND_HEADER_LENGTH = 3;

        protected enum WdCommandCode : byte
        {
            None = 0x00,
            Search = 0x40,
            Ip = 0x41,
            Mac = 0x42,
            Firm = 0x43,
            SetRead = 0x50,
            SetWrite = 0x51,
            SetReadV101 = 0x52,
            SetWriteV101 = 0x53,
        }

        /// <summary>
        /// Reply status, read from the header's extended byte; only Success has the value zero.
        /// </summary>
        public enum WdError : byte
        {
            Success = 0x00,     // 正常動作
            Format = 0x01,     // エラー発生
            UserPassword = 0x02,     // 認証失敗
            Mode = 0x03, 
            FromWrite = 0x04, 
            MacAddress = 0x05, 
            ResponseBusy = 0x06, 
        }
        /// <summary>
        /// Mode byte of a search reply; values count up from Stop = 0 through Test = 5.
        /// </summary>
        public enum ConnectMode : int
        {
            Stop = 0,
            Run,
            Init,
            Hard,
            Soft,
            Test,
        }

        /// <summary>
        /// Mirrors the three header bytes in wire order.
        /// </summary>
        protected struct TWdHeader
        {
            public byte header;
            public WdCommandCode command;
            public byte extended;
        }

        /// <summary>
        /// デバイスに送信すデータを生成する
        /// </summary>
        /// <returns>デバイスに送信するデータ </returns>
        public abstract byte[] GetBytes();

        /// <summary>
        /// 受信したデータのセットして、解析する
        /// </summary>
        /// <param name="response">デバイスから受信したデータ</param>
        public abstract void SetResponse(byte[] response);


        /// <summary>
        /// 受信したデータの正当性を判定する
        /// </summary>
        /// <param name="response">デバイスから受信したデータ</param>
        /// <returns></returns>
        public abstract bool ValidResponse(byte[] response);
    }

}
