using System;
using System.Runtime.Serialization;

namespace Solriro.Devices
{
    /// <summary>
    /// デバイスをグループで管理するためのID
    /// </summary>
    [Serializable]
    [DataContract]
    public class GroupId
    {
        /// <summary>
        /// 空のGroupId
        /// </summary>
        public static GroupId Empty { get; private set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public GroupId()
        {
        }
    }
}
