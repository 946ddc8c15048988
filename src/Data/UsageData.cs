/*
 * Holds one usage record: a record ID, a date kept as text, and input and output token counts. The
 * Date setter turns null into "". The token counts are stored as given, with no check for negative
 * values.
 */
namespace AITranslate.Data {
    /// <summary>
    /// 使用量データクラス
    /// </summary>
    public class UsageData {
        // 内部データの初期化
        public UsageData() {
            recordId = 0;
            date = "";
            inputToken = 0;
            outputToken = 0;
        }

        // 内部データを指定しての初期化
        public UsageData(int recordId, string date, int inputToken, int outputToken) {
            RecordID = recordId;
            // Goes through the Date setter, so a null date becomes "" just as it does with the
            // default constructor.
            Date = date;
            InputToken = inputToken;
            OutputToken = outputToken;
        }

        /// <summary>
        /// レコードID
        /// </summary>
        public int RecordID {
            get { return this.recordId; }
            set { this.recordId = value; }
        }

        /// <summary>
        /// 使用日
        /// </summary>
        public string Date {
            get { return this.date; }
            // Any string is accepted as the date; its format is not checked here.
            set { this.date = (value == null ? "" : value); }
        }

        /// <summary>
        /// 入力トークン
        /// </summary>
        public int InputToken {
            get { return this.inputToken; }
            set { this.inputToken = value; }
        }

        /// <summary>
        /// 出力トークン
        /// </summary>
        public int OutputToken {
            get { return this.outputToken; }
            set { this.outputToken = value; }
        }

        private int recordId;
        private string date;
        private int inputToken;
        private int outputToken;
    }
}
