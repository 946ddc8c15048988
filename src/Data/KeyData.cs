/*
 * Holds one API key record: an integer record ID and the key text. The key setter turns null into
 * "", so APIKey never returns null.
 */
namespace AITranslate.Data {
    /// <summary>
    /// APIキーデータクラス
    /// </summary>
    public class KeyData {
        // 内部データの初期化
        public KeyData() {
            recordId = 0;
            apiKey = "";
        }

        // 内部データを指定しての初期化
        public KeyData(int recordId, string apiKey) {
            // Values pass through the setters, so a null key given here is stored as "".
            RecordID = recordId;
            APIKey = apiKey;
        }

        /// <summary>
        /// レコードID
        /// </summary>
        public int RecordID {
            get { return this.recordId; }
            set { this.recordId = value; }
        }

        /// <summary>
        /// APIキー
        /// </summary>
        public string APIKey {
            get { return this.apiKey; }
            set { this.apiKey = (value == null? "" : value); }
        }

        private int recordId;
        private string apiKey;
    }
}
