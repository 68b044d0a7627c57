/*
 * Identifies a device either by a WD code plus a MAC address or by a byte device code, and
 * provides equality, hashing and display strings for both forms. wdCode chooses the form: a
 * nonzero value makes ProductId, ==, != and GetHashCode use the MAC, while zero makes them use
 * deviceCode. Equals delegates to ==, which takes its mode from the left operand, so equality and
 * hashing agree when both IDs are of the same form.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Solriro.Devices
{
    /// <summary>
    /// デバイスを型式から識別するID。
    /// </summary>
    [Serializable]
    [DataContract]
    public class DeviceId
    {
        /// <summary>
        /// Deviceの種別
        /// </summary>
        public enum Types
        {
            /// <summary>
            /// WDシリーズ
            /// </summary>
            Wd,
            /// <summary>
            /// Conetシリーズ
            /// </summary>
            Solriro,
            /// <summary>
            /// A Mock ID shows its MAC in CodeString when every deviceCode byte is zero, and the
            /// hex code otherwise.
            /// </summary>
            Mock
        }

        /// <summary>
        /// WDCode
        /// </summary>
        [DataMember]
        private UInt16 wdCode = 0;

        /// <summary>
        /// MACアドレス
        /// </summary>
        [DataMember]
        private string macAddress = null;

        /// <summary>
        /// Conetデバイスがもつmimid1～mimid4をそれぞれエンディアンスワップした情報。
        /// </summary>
        [DataMember]
        private byte[] deviceCode = new byte[12];

        #region Constructor
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="deviceCode"></param>
        public DeviceId(byte[] deviceCode)
        {
            // wdCode 0 selects the deviceCode paths for comparison and hashing. The array is
            // stored by reference.
            this.Type = DeviceId.Types.Solriro;
            this.deviceCode = deviceCode;
            this.wdCode = 0;
            this.macAddress = string.Empty;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="wdCode"></param>
        /// <param name="macAddress"></param>
        public DeviceId(UInt16 wdCode, string macAddress)
        {
            // deviceCode keeps the 12 zero bytes from its field initializer.
            this.Type = DeviceId.Types.Wd;
            this.wdCode = wdCode;
            this.macAddress = macAddress;
        }
        #endregion

        #region プロパティ

        /// <summary>
        /// Deviceの種別
        /// </summary>
        [DataMember]
        public DeviceId.Types Type
        {
            get;
            set;
        }

        /// <summary>
        /// 製品ID
        /// </summary>
        public UInt16 ProductId
        {
            get
            {
                // Type=Conetのとき、識別を正しく行うために、UINT16に変換
                if (this.wdCode == 0)
                {
                    // The first two code bytes are read most significant first, so {0x12, 0x34,
                    // ...} gives 0x1234 on a little-endian host.
                    byte[] ProductId = new byte[2];
                    ProductId[0] = deviceCode[1];
                    ProductId[1] = deviceCode[0];
                    return BitConverter.ToUInt16(ProductId, 0);
                }
                else
                {
                    return this.wdCode;
                }
            }
        }


        public string CodeString
        {
            get
            {
                // The sum only tests whether every byte is zero.
                int sum = 0;
                foreach (int value in this.deviceCode)
                {
                    sum += value;
                }
                if (this.Type == Types.Wd || (this.Type == Types.Mock && sum == 0))
                {
                    return this.macAddress.Replace("-", string.Empty);
                }
                // Hex of all the code bytes with the dashes stripped, so {0x01, 0xAB} becomes
                // "01AB".
                return BitConverter.ToString(this.deviceCode).Replace("-", string.Empty);
            }
        }

        /// <summary>
        /// シリアルナンバー部分を返す
        /// </summary>
        public string SerialNumber
        {
            get
            {
                string message = string.Empty;

                // Bytes 6 to 11 each become the character with the same code, so deviceCode needs
                // at least 12 bytes.
                for (int index = 6; index < 12; index++)
                {
                    message += Convert.ToChar(this.deviceCode[index]);
                }

                return message;
            }
        }

        #endregion

        #region 演算子
        /// <summary>
        /// DeviceIdを比較
        /// </summary>
        /// <param name="id1">比較対象のDeviceId1</param>
        /// <param name="id2">比較対象のDeviceId2</param>
        /// <returns></returns>
        public static bool operator == (DeviceId id1, DeviceId id2)
        {
            bool isEqual = true;

            // Only id1 chooses the mode. id1 must not be null, because its wdCode is read before
            // any guard.
            if (id1.wdCode == 0)
            {
                // For code-based IDs the result is byte-by-byte equality of the two arrays, as
                // decided by SequenceEqual.
                try
                {
                    // 比較用のIDサイズが違う場合
                    if (id1.deviceCode.Length != id2.deviceCode.Length)
                    {
                        isEqual = false;
                    }

                    for (int i = 0; i < id1.deviceCode.Length; i++)
                    {
                        if (id1.deviceCode.GetValue(i) != id2.deviceCode.GetValue(i))
                        {
                            isEqual = false;
                        }
                    }
                    // 比較するコードがそれぞれ同じなら同じとみなす
                    isEqual = id1.deviceCode.SequenceEqual(id2.deviceCode);
                }
                catch (Exception)
                {
                    // Any exception, such as id2 being null, makes the IDs unequal.
                    isEqual = false;
                }
            }
            else
            {
                // MACs are compared as exact, case-sensitive strings, and a null id2 counts as
                // unequal.
                isEqual = (object)id2 != null && id1.macAddress.Equals(id2.macAddress);
            }

            return isEqual;
        }

        /// <summary>
        /// DeviceIdを比較
        /// </summary>
        /// <param name="id1">比較対象のDeviceId1</param>
        /// <param name="id2">比較対象のDeviceId2</param>
        /// <returns></returns>
        public static bool operator != (DeviceId id1, DeviceId id2)
        {
            bool notEqual = true;

            try
            {
                // WDシリーズはMACアドレスで比較する
                if (id1.wdCode != 0)
                {
                    // A null id2 throws here, is caught below, and counts as not equal.
                    return !id1.macAddress.Equals(id2.macAddress);
                }

                // 比較用のIDサイズが違う場合
                if (id1.deviceCode.Length != id2.deviceCode.Length)
                {
                    notEqual = true;
                }

                for (int i = 0; i < id1.deviceCode.Length; i++)
                {
                    if (id1.deviceCode.GetValue(i) != id2.deviceCode.GetValue(i))
                    {
                        notEqual = true;
                    }
                }
                // 比較するコードがそれぞれ異なれば異なるとみなす
                notEqual = !id1.deviceCode.SequenceEqual(id2.deviceCode);
            }
            catch (Exception)
            {
                notEqual = true;
            }

            return notEqual;
        }
        #endregion

        #region 比較、ハッシュ化

        /// <summary>
        /// HashCodeを返します
        /// </summary>
        /// <returns>ハッシュ</returns>
        public override int GetHashCode()
        {
            // Hashes the same data that == compares, so equal IDs of the same form hash alike.
            return (this.wdCode != 0) ? this.macAddress.GetHashCode() : BitConverter.ToString(this.deviceCode).GetHashCode();
        }

        /// <summary>
        /// Equals
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            var id = obj as DeviceId;
            // Casting to object avoids calling the overloaded == with a null operand.
            if ((object)id == null) return false;
            // this is the left operand, so this object's form decides the comparison.
            return this == id;
        }
        #endregion

    }
}
