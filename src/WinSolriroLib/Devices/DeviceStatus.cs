using System;
using System.Runtime.Serialization;
using Solriro.Drivers;
using Solriro.Commands;

namespace Solriro.Devices
{
    /// <summary>
    /// デバイスの状態を表すオブジェクト
    /// </summary>
    [Serializable]
    [DataContract]
    public class DeviceStatus
    {
        /// <summary>
        /// エラー種別
        /// </summary>
        public enum ErrorTypes
        {
            /// <summary>
            /// アラーム
            /// </summary>
            Alarm = '0',

            /// <summary>
            /// エラー
            /// </summary>
            Error,

            /// <summary>
            /// 警告
            /// </summary>
            Warning,

            /// <summary>
            /// エラー無し
            /// </summary>
            Ok,

            /// <summary>
            /// 未設定
            /// </summary>
            Undefined
        }

        /// <summary>
        /// 駆動状態
        /// </summary>
        public enum ModeTypes
        {
            /// <summary>
            /// 駆動中
            /// </summary>
            Running = '0',

            /// <summary>
            /// ストップ
            /// </summary>
            Stopped,

            /// <summary>
            /// 未設定
            /// </summary>
            Undefined
        }

        /// <summary>
        /// 原点戻り済みフラグ
        /// </summary>
        public enum PushInfoTypes
        {
            /// <summary>
            /// 原点戻り済み
            /// </summary>
            Available = '0',

            /// <summary>
            /// 未確定
            /// </summary>
            Unavailable,

            /// <summary>
            /// 未接続
            /// </summary>
            Undefined
        }

        /// <summary>
        /// デバイスロック状況
        /// </summary>
        public enum ToolCtrlTypes
        {
            /// <summary>
            /// ロックされていない
            /// </summary>
            Unlocked = '0',

            /// <summary>
            /// ロックされている
            /// </summary>
            Locked,

            /// <summary>
            /// 未設定
            /// </summary>
            Undefined
        }

        /// <summary>
        /// デバイスの駆動状態（駆動 or ストップ）
        /// </summary>
        [DataMember]
        public ModeTypes Mode
        {
            // Mode stays 0 until assigned, since the constructor sets nothing. 0 is not a named
            // member, so Undefined has to be set explicitly to mean unknown.
            get;
            set;
        }

        /// <summary>
        /// エラー状態（アラーム・ワーニング・エラー無し）
        /// </summary>
        [DataMember]
        public ErrorTypes Error
        {
            // Members count up from the character '0' (48): Alarm 48, Error 49, Warning 50, Ok 51,
            // Undefined 52, so (ErrorTypes)'3' is Ok. Inserting or reordering members shifts every
            // later value.
            get;
            set;
        }

        /// <summary>
        /// 原点戻り状態
        /// </summary>
        [DataMember]
        public PushInfoTypes PushInfo
        {
            // Same '0' base: Available 48, Unavailable 49, Undefined 50. The default 0 matches
            // none of them.
            get;
            set;
        }

        /// <summary>
        /// デバイスロック状態
        /// </summary>
        [DataMember]
        public ToolCtrlTypes ToolCtrl
        {
            // Unlocked 48, Locked 49, Undefined 50. Leaving it unassigned keeps 0, which is not
            // Undefined.
            get;
            set;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DeviceStatus()
        {
        }
    }
}
