using System;
using System.Xml.Serialization;

namespace Solriro
{
    /// <summary>
    /// ログを画面・ファイルに出力する際に使用するオブジェクト
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute]
    public class SolriroLogObject
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="l">ログレベル</param>
        /// <param name="category">ログカテゴリ名</param>
        /// <param name="m">メソッド名</param>
        /// <param name="line">行数</param>
        /// <param name="msg">ログメッセージ</param>
        public SolriroLogObject(SolriroLog.Level l, string category, string m, int line, string msg)
        {
            // All setters are private and only this constructor assigns them, so an entry does not
            // change after it is created.
            this.Level = l;
            this.Category = category;
            this.MethodName = m;
            this.Line = line;
            this.Message = msg;
        }

        /// <summary>
        /// ログレベル（デバッグ用など）
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public SolriroLog.Level Level { get; private set; }

        /// <summary>
        /// ログ出力カテゴリ名
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public string Category { get; private set; }

        /// <summary>
        /// メソッド名
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public string MethodName { get; private set; }

        /// <summary>
        /// 呼び出し行数
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public int Line { get; private set; }

        /// <summary>
        /// 実際のログメッセージ
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public string Message { get; private set; }

        /// <summary>
        /// Convert to string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Level's text is joined directly to Message with no separator. Category, MethodName
            // and Line are left out. A null Message concatenates as empty, leaving only the level
            // text.
            return Level.ToString() + Message;
        }
    }
}
