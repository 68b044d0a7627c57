using System.Windows.Forms;

namespace Solriro.Commands
{
    /// <summary>
    /// マルチドロップのデバイス検索用クラス
    /// </summary>
    public class UsbSearchOptions
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public UsbSearchOptions()
        {
        }
    }
}
