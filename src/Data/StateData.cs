/*
 * Holds one saved state record: a record ID, four integer settings and the last input, output and
 * summary texts. The default constructor sets all strings to "", and the string setters turn null
 * into "", so the three text properties never return null. The integer properties accept any value
 * without range checks.
 */
namespace AITranslate.Data {
    /// <summary>
    /// 状態データクラス
    /// </summary>
    public class StateData {
        // 内部データの初期化
        public StateData() {
            recordId = 0;
            styleValue = 0;
            langValue = 0;
            // TempValue starts at 1 while the other integers start at 0, so a new record does not
            // have a temperature of zero.
            tempValue = 1;
            checkValue = 0;
            lastInput = "";
            lastOutput = "";
            lastSummary = "";
        }

        // 内部データを指定しての初期化
        public StateData(int recordId, int styleValue, int langValue, int tempValue, int checkValue, string lastInput, string lastOutput, string lastSummary) {
            // Values pass through the setters, so null text arguments are stored as "" and the
            // integers are kept as given.
            RecordID = recordId;
            StyleValue = styleValue;
            LangValue = langValue;
            TempValue = tempValue;
            CheckValue = checkValue;
            LastInput = lastInput;
            LastOutput = lastOutput;
            LastSummary = lastSummary;
        }

        /// <summary>
        /// レコードID
        /// </summary>
        public int RecordID {
            get { return this.recordId; }
            set { this.recordId = value; }
        }

        /// <summary>
        /// スタイルの状態
        /// </summary>
        public int StyleValue {
            get { return this.styleValue; }
            set { this.styleValue = value; }
        }

        /// <summary>
        /// 言語スタイルの状態
        /// </summary>
        public int LangValue {
            get { return this.langValue; }
            set { this.langValue = value; }
        }

        /// <summary>
        /// 温度の状態
        /// </summary>
        public int TempValue {
            get { return this.tempValue; }
            set { this.tempValue = value; }
        }

        /// <summary>
        /// 高速翻訳の状態
        /// </summary>
        public int CheckValue {
            get { return this.checkValue; }
            set { this.checkValue = value; }
        }

        /// <summary>
        /// 最終入力値
        /// </summary>
        public string LastInput {
            get { return this.lastInput; }
            // Null becomes "", so callers can read LastInput, LastOutput and LastSummary without
            // null checks.
            set { this.lastInput = (value == null ? "" : value); }
        }

        /// <summary>
        /// 最終出力値
        /// </summary>
        public string LastOutput {
            get { return this.lastOutput; }
            set { this.lastOutput = (value == null ? "" : value); }
        }

        /// <summary>
        /// 最終要約値
        /// </summary>
        public string LastSummary {
            get { return this.lastSummary; }
            set { this.lastSummary = (value == null ? "" : value); }
        }

        private int recordId;
        private int styleValue;
        private int langValue;
        private int tempValue;
        private int checkValue;
        private string lastInput;
        private string lastOutput;
        private string lastSummary;
    }
}
