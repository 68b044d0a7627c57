/*
 * Converts Ethernet settings between text and wire bytes: dotted IPv4 strings to and from uint
 * values, MAC strings and bytes, 16- and 32-bit byte swaps, Shift-JIS string coding, and appenders
 * that grow a packet buffer. The Wd command classes chain these helpers. To build an address field
 * they call ConvIp and then SwapUS32, they use ConvMacAddr for a 6-byte MAC and GetBytes for
 * names, and they take the reverse path when parsing replies. Each Set* appender resizes the
 * caller's array so it ends right after what was written, so appenders must be called in packet
 * order.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Globalization;

namespace Solriro.Commands
{
    class EthernetCommon
    {
        /// <summary>
        /// 無効なIP
        /// </summary>
        public const string IP_BLANK = "0.0.0.0";

        /// <summary>
        /// ブロードキャストIP
        /// </summary>
        public const string IP_BROADCAST = "255.255.255.255";

        /// <summary>
        /// ブロードキャストMAC
        /// </summary>
        public const string MAC_BROADCAST = "FF:FF:FF:FF:FF:FF";

        /// <summary>
        /// IP文字列からuint型に変換
        /// </summary>
        /// <param name="strip"></param>
        /// <returns></returns>
        public static uint ConvIp(string strip)
        {
            char[] dot = new char[1];
            uint ip = 0;
            uint data = 0x00;

            dot[0] = '.';

            string[] parts = strip.Split(dot);
            if (parts.Length == 4)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (uint.TryParse(parts[i], out data))
                    {
                        // Part i is shifted by 8*(3-i), which is 24, 16, 8 and 0 for i = 0 to 3.
                        ip |= (data << (8 * (3 - i)));
                    }
                }
            }
            return ip;
        }

        /// <summary>
        /// UINT型の4Byteをマスク無しのIpアドレスの文字列へ変換
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        public static string ConvIp(uint ip)
        {
            return ConvIp(ip, false);
        }

        /// <summary>
        /// UINT型の4Byteをマスク有りのIpアドレスの文字列へ変換
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        public static string ConvIp(uint ip, bool pad)
        {
            byte[] tmp = null;
            string strip = IP_BLANK;

            tmp = BitConverter.GetBytes(ip);
            if (tmp != null)
            {
                if (pad)
                {
                    // Each octet is right-aligned in three characters, so the same value gives
                    // "192.168.  0.  1" and every padded result is 15 characters long.
                    strip = String.Format("{0,3}.{1,3}.{2,3}.{3,3}", tmp[3], tmp[2], tmp[1], tmp[0]);
                }
                else
                {
                    strip = String.Format("{0}.{1}.{2}.{3}", tmp[3], tmp[2], tmp[1], tmp[0]);
                }
            }

            return strip;
        }


        /// <summary>
        /// MACアドレスの文字列結果を変換して返す。
        /// </summary>
        /// <param name="mac"></param>
        /// <returns></returns>
        public unsafe static string ConvMacAddr(byte* mac)
        {
            // Reads exactly six bytes from the pointer, which the caller must guarantee are
            // readable, and writes them as uppercase hex pairs joined by colons.
            return String.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}",
                                      *mac, *(mac+1), *(mac + 2), *(mac + 3), *(mac + 4),*(mac + 5));
        }
        /// <summary>
        /// MACアドレスの文字列結果を変換して返す。
        /// </summary>
        /// <param name="mac"></param>
        /// <returns></returns>
        public static string ConvMacAddr(byte[] mac)
        {
            return String.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}",
                                      mac[0], mac[1], mac[2], mac[3], mac[4], mac[5]);
        }

        /// <summary>
        /// コロンで区切られたMACアドレスの文字列をリトルエンディアンで格納したbyte配列を生成して返す。
        /// </summary>
        /// <param name="MacAddress"></param>
        /// <returns></returns>
        public static int ConvMacAddr(string MacAddress, ref byte[] data, int offset)
        {
            // Expects the "XX:XX:XX:XX:XX:XX" layout, taking pair i from character i*3, so any
            // single-character separator works. A string shorter than 17 characters throws from
            // Substring.
            int index = 0;
            byte[] macBytes = new byte[6];

            for (index = 0; index < 6; index++)
            {
                // The TryParse result is ignored, so a pair that cannot be parsed leaves that byte
                // at 0 while the other pairs still parse.
                Byte.TryParse(MacAddress.Substring(index * 3, 2), NumberStyles.AllowHexSpecifier, null, out macBytes[index]);
            }

            // Array.Resize allocates when data is null and drops anything past offset + 6. The
            // bytes keep their string order, and the returned length is the next free offset.
            Array.Resize(ref data, offset + 6);
            Array.Copy(macBytes, 0, data, offset, 6);
            return data.Length;
        }

        /// <summary>
        /// upper2, lower2に格納された2Byte変数をエンディアン入れ替える
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static UInt16 SwapUS16(UInt16 value)
        {
            // Swaps the two bytes, so 0x1234 becomes 0x3412.
            return (UInt16)((value >> 8 & 0x00FF) | (value << 8 & 0xFF00));
        }

        /// <summary>
        /// upper2, lower2に格納された2Byte変数をエンディアン入れ替える
        /// </summary>
        /// <param name="value"></param>
        public static void SwapUS16(ref UInt16 value)
        {
            value = SwapUS16(value);
        }

        /// <summary>
        /// umid1～umid4に格納された4Byte変数をエンディアン入れ替える
        /// </summary>
        /// <param name="value"></param>
        public static UInt32 SwapUS32(UInt32 value)
        {
            // Reverses all four bytes, so 0x12345678 becomes 0x78563412. Applied to a ConvIp
            // value, it makes BitConverter emit the octets in dotted order on a little-endian
            // host.
            return (UInt32)((value >> 24 & 0x000000ff) |
                             (value >> 8 & 0x0000ff00) |
                             (value << 8 & 0x00ff0000) |
                             (value << 24 & 0xff000000));
        }

        /// <summary>
        ///  umid1～umid4に格納された4Byte変数をエンディアン入れ替える
        /// </summary>
        /// <param name="value"></param>
        public static void SwapUS32(ref UInt32 value)
        {
            value = SwapUS32(value);
        }
        /// <summary>
        /// バイト列を文字列に変換する
        /// </summary>
        /// <param name="bytes">文字列を格納しているバイト配列</param>
        /// <returns>指定したバイト配列をデコードする文字列</returns>
        public static String GetString(byte[] bytes)
        {
            // Every string helper here uses Shift-JIS, so byte counts and the decoded text agree
            // between the writers and the readers.
            Encoding enc = Encoding.GetEncoding("shift-jis");
            return enc.GetString(bytes);
        }
        /// <summary>
        /// バイト列を文字列に変換する
        /// </summary>
        /// <param name="bytes">文字列を格納しているバイト配列</param>
        /// <param name="index">デコードの最初の位置</param>
        /// <param name="count">デコードするバイト数</param>
        /// <returns>指定したバイト配列をデコードする文字列</returns>
        public static String GetString(byte[] bytes, int index, int count)
        {
            Encoding enc = Encoding.GetEncoding("shift-jis");
            return enc.GetString(bytes, index, count);
        }

        /// <summary>
        /// 文字列をバイト列に変換する
        /// </summary>
        /// <param name="s">バイト配列に変換する文字列</param>
        /// <returns>文字列に対応するバイト配列</returns>
        public static byte[] GetBytes(String s)
        {
            Encoding enc = Encoding.GetEncoding("shift-jis");
            // Null yields an empty array, so callers can read .Length of the result without a
            // check.
            if (s == null)
                return new byte[0];
            else
                return enc.GetBytes(s);
        }

        /// <summary>
        /// 文字列をバイト列に変換する
        /// </summary>
        /// <param name="s">エンコードする文字列</param>
        /// <param name="charIndex">エンコードの最初の文字位置</param>
        /// <param name="charCount">エンコードする文字数</param>
        /// <param name="bytes">エンコードされたバイト列を格納するバイト配列</param>
        /// <param name="byteIndex">エンコードされたバイト列を格納するインデック開始位置</param>
        /// <returns>bytesに書き込まれるバイト数</returns>
        public static int GetBytes(String s, int charIndex, int charCount, byte[] bytes, int byteIndex)
        {
            Encoding enc = Encoding.GetEncoding("shift-jis");
            // Null writes nothing and returns 0. For any other string, bytes must have room from
            // byteIndex on, or the encoder throws.
            if (s == null)
                return 0;
            else
                return enc.GetBytes(s, charIndex, charCount, bytes, byteIndex);
        }

        /// <summary>
        /// 指定した文字列をエンコードした時に得られるバイト数を計算する
        /// </summary>
        /// <param name="data">エンコードを行いたい対象となる文字列</param>
        /// <returns>dataをエンコードして生成されるバイト数</returns>
        public static int GetByteCount(String data)
        {
            // Counts encoded bytes rather than characters, so a double-byte Shift-JIS character
            // adds 2. Null counts as 0.
            Encoding enc = Encoding.GetEncoding("shift-jis");
            if (data == null)
                return 0;
            else
                return enc.GetByteCount(data);
        }

        /// <summary>
        /// 文字列格納形式到達値(文字列長-1Byte, 文字列データ)を指定したbyte配列の指定位置から格納
        /// </summary>
        /// <param name="data">格納用byte配列。</param>
        /// <param name="str">格納対象文字列</param>
        /// <param name="offset">格納位置</param>
        /// <returns>格納用byte配列に対する次回格納位置</returns>
        public static int SetVarLenStr(ref byte[] data, String str, int offset)
        {
            int Index = offset;

            // Writes one length byte followed by the encoded text. Example: "AB" at offset 3
            // leaves data 6 bytes long with data[3] = 2 and the text in data[4..5], and returns 6.
            int ByteSize = GetByteCount(str);

            // The buffer is sized to end right after the string, and bytes already past that point
            // are dropped. A null string still writes a single 0 length byte.
            Array.Resize(ref data, offset + ByteSize + 1);

            data[Index++] = (byte)ByteSize;
            // The ?? only supplies a character count, because GetBytes writes nothing for null.
            GetBytes(str, 0, (str ?? string.Empty).Length, data, Index);
            Index += ByteSize;

            return Index;
        }

        /// <summary>
        /// 文字列格納形式到達値(文字列長-1Byte, 文字列データ)を指定したbyte配列の指定位置から格納
        /// </summary>
        /// <param name="data">格納用byte配列。</param>
        /// <param name="str">格納対象文字列。文字列長を記載したbyte</param>
        /// <param name="offset">格納位置</param>
        /// <returns>格納用byte配列に対する次回格納位置</returns>
        public static int SetFixLenStr(ref byte[] data, String str, int offset)
        {
            int Index = offset;

            int ByteSize = GetByteCount(str);

            // Works like SetVarLenStr without the length byte, so the reader must know the length
            // in advance. A null or empty string shrinks data to offset and returns offset.
            Array.Resize(ref data, offset + ByteSize);

            GetBytes(str, 0, (str ?? string.Empty).Length, data, Index);
            Index += ByteSize;

            return Index;
        }

        /// <summary>
        /// byte配列をbyte配列の指定位置から格納
        /// </summary>
        /// <param name="dst">格納用byte配列。</param>
        /// <param name="src">格納対象byte配列。</param>
        /// <param name="offset">格納位置</param>
        /// <returns>格納用byte配列に対する次回格納位置</returns>
        public static int SetFixLenByte(ref byte[] dst, byte[] src, int offset)
        {
            // Appends src at offset and drops anything beyond it. src must not be null.
            Array.Resize(ref dst, offset + src.Length);

            Array.Copy(src, 0, dst, offset, src.Length);

            return offset + src.Length;

        }
        /// <summary>
        /// 任意byte[]配列に対して任意のstructureからbyte配列への変換を行ってデータを格納する
        /// </summary>
        /// <param name="data">変換したbyteを格納するための配列</param>
        /// <param name="structure">byteへ変換するstructure構造体</param>
        /// <param name="offset">格納位置</param>
        public static void SetStructureData(ref byte[] data, object structure, int offset)
        {
            // The buffer size is the marshalled size of the structure, not its managed size.
            byte[] buf = new byte[Marshal.SizeOf(structure)];
            // Pinning holds the buffer in place while StructureToPtr writes through its address.
            // After Free, buf is used as an ordinary array.
            GCHandle gc = GCHandle.Alloc(buf, GCHandleType.Pinned);
            Marshal.StructureToPtr(structure, gc.AddrOfPinnedObject(), false);
            gc.Free();

            // Unlike the other appenders this returns nothing, so the caller must add the
            // marshalled size to offset itself.
            Array.Resize(ref data, offset + buf.Length);

            Array.Copy(buf, 0, data, offset, buf.Length);
        }

        /// <summary>
        /// 指定した位置の情報を文字列として取得する。
        /// </summary>
        /// <param name="packet">取得対象のバイト配列</param>
        /// <param name="offset">取得対象の開始位置</param>
        /// <returns></returns>
        public static string GetDataString(byte[] packet, int offset)
        {
            // Reads a field as SetVarLenStr writes it: packet[offset] is the byte count and the
            // text follows. A zero count returns "" without decoding anything.
            if (packet[offset] > 0)
            {
                return EthernetCommon.GetString(packet, offset + 1, packet[offset]);
            }
            else
            {
                return "";
            }

        }

    }
}
