/*
 * Keeps the user's API keys, saved answer state, token usage and property settings in memory and
 * mirrors them to a SQLite database, and gates use of the product on the registry license check.
 * The constructor opens the database at the fixed user-data path, creates any missing tables and
 * loads all four tables into lists and the Properties collection. Writes go through
 * UpsertDBFromData, which picks a statement by the argument's runtime type and runs it in its own
 * transaction. CheckAndRequestLicense can launch an external license tool and then reads the
 * registry again. One SqliteHelper serves every database method and is closed by CloseDB or the
 * finalizer.
 */
namespace AITranslate.Manager
{
    using AITranslate.Constants;
    using AITranslate.Data;
    using AITranslate.Helper;
    using AITranslate.Utils;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using W = System.Windows;
    using Process = System.Diagnostics.Process;
    using ProcessStartInfo = System.Diagnostics.ProcessStartInfo;

    public class MainManager
    {
        #region Private members

        /// <summary>
        /// In-memory copies of the three tables; LoadUserData replaces them all, while SaveApiKey
        /// only appends to mKeyList.
        /// </summary>
        private List<KeyData> mKeyList;
        private List<StateData> mStateList;
        private List<UsageData> mUsageList;

        /// <summary>
        /// Created in the constructor and used for every license check; each call goes back to the
        /// registry, so results follow changes made by the external tool.
        /// </summary>
        private RegHelper mRegHelper;
        /// <summary>
        /// Created on the first ConnectDB and then kept, so reconnecting closes and reopens the
        /// same helper.
        /// </summary>
        private SqliteHelper mSqlHelper;

        #endregion

        #region Database table command

        /* ----------------------------------------------------------------- */
        /// <summary>
        /// keydata
        /// </summary>
        /* ----------------------------------------------------------------- */
        private readonly string QueryKeyTableCreate =
            "CREATE TABLE IF NOT EXISTS keydata (" +
            "recordId INTEGER PRIMARY KEY, " +
            "key BLOB NOT NULL" +
            ")";

        /* ----------------------------------------------------------------- */
        /// <summary>
        /// statedata
        /// </summary>
        /* ----------------------------------------------------------------- */
        private readonly string QueryStateTableCreate =
            "CREATE TABLE IF NOT EXISTS statedata (" +
            "recordId INTEGER PRIMARY KEY, " +
            "styleValue INTEGER NOT NULL, " +
            "langValue INTEGER NOT NULL, " +
            "tempValue INGETER NOT NULL, " +
            "checkValue INTEGER NOT NULL, " +
            "lastInput TEXT NOT NULL, " +
            "lastOutput TEXT NOT NULL, " +
            "lastSummary TEXT NOT NULL" +
            ")";

        /* ----------------------------------------------------------------- */
        /// <summary>
        /// usagedata
        /// </summary>
        /* ----------------------------------------------------------------- */
        private readonly string QueryUsageTableCreate =
            "CREATE TABLE IF NOT EXISTS usagedata (" +
            "recordId INTEGER PRIMARY KEY, " +
            "date TEXT NOT NULL, " +
            "inputToken INTEGER NOT NULL, " +
            "outputToken INTEGER NOT NULL" +
            ")";

        /* ----------------------------------------------------------------- */
        /// <summary>
        /// propdata
        /// </summary>
        /* ----------------------------------------------------------------- */
        private readonly string QueryPropertiesTableCreate =
            "CREATE TABLE IF NOT EXISTS propdata (" +
            "key TEXT PRIMARY KEY, " +
            "value TEXT NOT NULL" +
            ")";

        /* ----------------------------------------------------------------- */
        /// <summary>
        /// [keydata, statedata, usagedata, propdata] Select
        /// </summary>
        /* ----------------------------------------------------------------- */
        private readonly string QueryKeyRecordsSelect = "SELECT recordId, key FROM keydata";
        /// <summary>
        /// The column order here sets the indices GetStateDatas reads, from 0 for recordId to 7 for
        /// lastSummary.
        /// </summary>
        private readonly string QueryStateRecordsSelect =
            "SELECT recordId, styleValue, langValue, tempValue, checkValue, lastInput, lastOutput, lastSummary FROM statedata";
        /// <summary>
        /// Columns 0 to 3 map to RecordID, Date, InputToken and OutputToken in GetUsageDatas.
        /// </summary>
        private readonly string QueryUsageRecordsSelect = "SELECT recordId, date, inputToken, outputToken from usagedata";
        /// <summary>
        /// Column 0 is the text key and column 1 its value, as read by GetPropDatas.
        /// </summary>
        private readonly string QueryPropertiesRecordsSelect = "SELECT key, value from propdata";

        /* ----------------------------------------------------------------- */
        /// <summary>
        /// [keydata, statedata, usagedata] Upsert一括処理
        /// </summary>
        /* ----------------------------------------------------------------- */
        private readonly string QueryKeyRecordUpsert = "INSERT INTO keydata (recordId, key) VALUES (?, ?)" +
            " ON CONFLICT(recordId) DO UPDATE SET key = ? WHERE recordId = ?";
        /// <summary>
        /// Placeholders are positional: eight for the insert, seven for the SET clause and one for
        /// WHERE recordId, sixteen in all, which is why UpsertDBFromData binds the state fields
        /// twice.
        /// </summary>
        private readonly string QueryStateRecordUpsert =
            "INSERT INTO statedata (recordId, styleValue, langValue, tempValue, checkValue, lastInput, lastOutput, lastSummary) VALUES (?, ?, ?, ?, ?, ?, ?, ?)" +
            " ON CONFLICT(recordId) DO UPDATE SET styleValue = ?, langValue = ?, tempValue = ?, checkValue = ?, lastInput = ?, lastOutput = ?, lastSummary = ? WHERE recordId = ?";
        /// <summary>
        /// Eight placeholders: four insert values, three SET values, then recordId for WHERE.
        /// </summary>
        private readonly string QueryUsageRecordUpsert = "INSERT INTO usagedata (recordId, date, inputToken, outputToken) VALUES (?, ?, ?, ?)" +
            " ON CONFLICT(recordId) DO UPDATE SET date = ?, inputToken = ?, outputToken = ? WHERE recordId = ?";

        /* ----------------------------------------------------------------- */
        /// <summary>
        /// [propdata] Upsert別処理
        /// </summary>
        /* ----------------------------------------------------------------- */
        private readonly string QueryPropertiesRecordUpsert = "INSERT INTO propdata (key, value) VALUES (?, ?)" +
            " ON CONFLICT(key) DO UPDATE SET value = ? WHERE key = ?";

        /* ----------------------------------------------------------------- */
        /// <summary>
        /// [keydata, statedata, usagedata] Insert
        /// </summary>
        /* ----------------------------------------------------------------- */
        private readonly string QueryKeyRecordInsert = "INSERT INTO keydata (recordId, key) VALUES (?, ?)";

        private readonly string QueryStateRecordInsert =
            "INSERT INTO statedata (recordId, styleValue, langValue, tempValue, checkValue, lastInput, lastOutput, lastSummary) VALUES (?, ?, ?, ?, ?, ?, ?, ?)";

        private readonly string QueryUsageRecordInsert = "INSERT INTO usagedata (recordId, date, inputToken, outputToken) VALUES (?, ?, ?, ?)";

        /* ----------------------------------------------------------------- */
        /// <summary>
        /// [keydata, statedata, usagedata] Update
        /// </summary>
        /* ----------------------------------------------------------------- */
        private readonly string QueryKeyRecordUpdate = "UPDATE keydata SET key = ? WHERE recordId = ?";

        /// <summary>
        /// recordId is the last parameter, after the seven SET values.
        /// </summary>
        private readonly string QueryStateRecordUpdate =
            "UPDATE statedata SET styleValue = ?, langValue = ?, tempValue = ?, checkValue = ?, lastInput = ?, lastOutput = ?, lastSummary = ? WHERE recordId = ?";

        /// <summary>
        /// Parameter order is date, inputToken, outputToken, then recordId.
        /// </summary>
        private readonly string QueryUsageRecordUpdate = "UPDATE usagedata SET date = ?, inputToken = ?, outputToken = ? WHERE recordId = ?";

        /* ----------------------------------------------------------------- */
        /// <summary>
        /// テーブル存在確認
        /// </summary>
        /* ----------------------------------------------------------------- */
        private readonly string QueryTableExistCheck =
            "SELECT COUNT(*) FROM sqlite_master WHERE TYPE=\"table\" AND name=\"keydata\" OR name=\"statedata\" OR name=\"usagedata\"";

        /// <summary>
        /// ConnectDB compares the existence count with this value; any other count triggers the
        /// CREATE TABLE IF NOT EXISTS pass for keydata, statedata and usagedata.
        /// </summary>
        private readonly int DbTableCount = 3;
        /// <summary>
        /// Passed to OpenOrCreate as the query timeout; 10000 ms is ten seconds.
        /// </summary>
        private readonly int QueryTimeoutMs = 10000;

        /* ----------------------------------------------------------------- */
        /// <summary>
        /// Propertiesテーブル存在確認
        /// </summary>
        /* ----------------------------------------------------------------- */
        private readonly string QueryPropTableExistCheck = "SELECT COUNT(*) FROM sqlite_master WHERE TYPE=\"table\" AND name=\"propdata\"";

        #endregion

        #region Message

        /// <summary>
        /// Dialog title shared by both license messages.
        /// </summary>
        private readonly string MSG_LICENSED_TITLE = "ライセンス認証が確認できませんでした";

        /// <summary>
        /// Yes/No prompt shown when no valid serial is found; a Yes answer launches the license
        /// tool.
        /// </summary>
        private readonly string MSG_LICENSED_NONE = "本製品のライセンス認証が確認できませんでした。\r\n" + "\r\n" +
            "認証手続きを完了されていないか、ウィルス対策ソフト等の外的要因により、認証情報が削除されたことなどが考えられます。\r\n" + "\r\n" +
            "本製品のご利用には、ライセンス認証が必要となります。\r\n" + "認証手続きを実行しますか？";

        /// <summary>
        /// OK-only message shown when the serial still fails the check after the prompt.
        /// </summary>
        private readonly string MSG_LICENSED_FAILURE = "本製品のライセンス認証が確認できませんでした。\r\n" + "\r\n" +
            "本製品のご利用には、ライセンス認証が必要となります。\r\n" + "\r\n" +
            "認証手続きを完了されていない場合、［ヘルプ］メニュー内の［ライセンス認証の確認］より、認証手続きの実行をお願いします。\r\n" +
            "\r\n" + "認証手続きを完了されている場合、この問題は、本製品を一度終了して開きなおすことで改善する可能性があります。\r\n" +
            "改善がない場合、ウィルス対策ソフト等の外的要因により、認証情報の保存が制限された、または保存後に削除されたことなどが考えられます。\r\n" +
            "ウィルス対策ソフト等のセキュリティ設定をご確認の上で、もう一度認証手続きをお試しください。";

        #endregion

        #region Constructor

        /// <summary>
        /// The lists and Properties start empty, so the getters work even when the database cannot
        /// be opened; LoadUserData replaces them only after ConnectDB succeeds.
        /// </summary>
        public MainManager()
        {
            mKeyList = new List<KeyData>();
            mStateList = new List<StateData>();
            mUsageList = new List<UsageData>();

            Properties = new PropData();
            mRegHelper = new RegHelper();

            // Prepare DB, table
            if (ConnectDB(Path.USER_DATA_DB_PATH))
            {
                LoadUserData();
            }
        }

        /// <summary>
        /// The finalizer runs on the garbage collector's thread at no fixed time, so CloseDB is the
        /// deterministic way to release the database.
        /// </summary>
        ~MainManager()
        {
            if (mSqlHelper != null)
                mSqlHelper.CloseDataBase();
        }

        #endregion

        #region Public member functions

        public PropData Properties { get; set; }

        public bool IsLicensed()
        {
            return mRegHelper.GetProductLicensed();
        }

        /// <summary>
        /// Returns true at once when the serial passes. Otherwise it shows the prompt, and on Yes
        /// it starts the license tool with the current serial and waits for it to exit. Any error
        /// from starting it is ignored. Either way the registry is read again. An answer of No, or
        /// a tool that leaves no valid serial, shows the failure message and returns false. A valid
        /// serial returns true. For example, serial "X" gives arguments "-sX -t100".
        /// </summary>
        public bool CheckAndRequestLicense()
        {
            if (mRegHelper.GetProductLicensed())
            {
                return true;
            } else
            {
                var result = W.MessageBox.Show(MSG_LICENSED_NONE, MSG_LICENSED_TITLE, W.MessageBoxButton.YesNo);
                if (result == W.MessageBoxResult.Yes)
                {
                    string serial = mRegHelper.GetProductSerial();
                    string path = Path.LICENSE_KICKER_PATH;

                    ProcessStartInfo info = new ProcessStartInfo();
                    info.FileName = path;
                    // The serial follows -s with no space between, so an empty serial gives "-s
                    // -t100".
                    info.Arguments = "-s" + serial + " -t100";

                    try
                    {
                        Process process = Process.Start(info);
                        // Blocks the calling thread, which for a MessageBox caller is the UI
                        // thread, until the tool process ends.
                        process.WaitForExit();
                    } catch (Exception ex) {}
                }

                // This check runs again after the prompt so a serial written by the tool counts in
                // this same call.
                if (!mRegHelper.GetProductLicensed())
                {
                    W.MessageBox.Show(MSG_LICENSED_FAILURE, MSG_LICENSED_TITLE, W.MessageBoxButton.OK);
                    return false;
                }
                
                return true;
            }
        }

        #endregion

        #region Public member functions(DB connect)

        /// <summary>
        /// Closes any open connection before opening or creating the file at path. result starts as
        /// the open result and is ANDed with every later step, so one failed statement makes the
        /// whole call false, though the remaining statements still run. The change callback is set
        /// and IsDBConnected is checked even when opening failed, and the call returns false when
        /// the database is not open.
        /// </summary>
        internal bool ConnectDB(string path, SqliteHelper.NativeMethods.SqliteUpdateCallBack callBack = null)
        {
            bool result = false;

            if (mSqlHelper == null)
                mSqlHelper = new SqliteHelper();
            else if (mSqlHelper.IsDataBaseOpen())
                mSqlHelper.CloseDataBase();

            result = mSqlHelper.OpenOrCreate(path, false, QueryTimeoutMs);
            if (result)
            {
                // 起動時にすべてのテーブルの存在を確認
                var cursor = mSqlHelper.GetQueryCursor(QueryTableExistCheck);
                // The rebuild runs when the count query gives no row or any count other than 3.
                // Because each CREATE uses IF NOT EXISTS, tables that are already there are
                // untouched, so with a count of 2 only the missing table is created.
                if (!cursor.ExistRow() || (cursor.GetInt(0) != DbTableCount))
                { // いずれのテーブルも存在しなければ再構築
                    cursor.Close();

                    // BEGIN IMMEDIATE takes the write lock before the CREATE statements, so they
                    // commit together.
                    result &= mSqlHelper.ExecuteQuery("BEGIN IMMEDIATE TRANSACTION create_table");
                    result &= mSqlHelper.ExecuteQuery(QueryKeyTableCreate);
                    result &= mSqlHelper.ExecuteQuery(QueryStateTableCreate);
                    result &= mSqlHelper.ExecuteQuery(QueryUsageTableCreate);
                    result &= mSqlHelper.ExecuteQuery("COMMIT TRANSACTION create_table");
                }
                else cursor.Close();

                // PropertiesTableの存在確認
                cursor = mSqlHelper.GetQueryCursor(QueryPropTableExistCheck);
                // propdata is created on its own when its count is 0 or no row comes back,
                // whatever happened to the other three tables.
                if (!cursor.ExistRow() || cursor.GetInt(0) == 0)
                {    // プロパティデータテーブルが無ければ作成
                    cursor.Close();

                    result &= mSqlHelper.ExecuteQuery("BEGIN IMMEDIATE TRANSACTION create_table");
                    result &= mSqlHelper.ExecuteQuery(QueryPropertiesTableCreate);
                    result &= mSqlHelper.ExecuteQuery("COMMIT TRANSACTION create_table");
                }
                else cursor.Close();
            }

            mSqlHelper.SetChangedCallBack(callBack);
            result &= IsDBConnected();
            return result;
        }

        /// <summary>
        /// Leaves mSqlHelper in place, so a later ConnectDB reuses the same helper.
        /// </summary>
        public void CloseDB()
        {
            if (mSqlHelper != null)
                mSqlHelper.CloseDataBase();
        }

        public bool IsDBConnected()
        {
            return (mSqlHelper != null) && (mSqlHelper.IsDataBaseOpen());
        }

        #endregion

        #region Public member functions(User data)

        /// <summary>
        /// Does nothing when disconnected and keeps the current collections; otherwise it replaces
        /// all four from the database.
        /// </summary>
        public void LoadUserData()
        {
            if (!IsDBConnected()) return;

            mKeyList = GetKeyDatas();
            mStateList = GetStateDatas();
            mUsageList = GetUsageDatas();

            Properties = GetPropDatas();
        }

        /// <summary>
        /// Only the newest entry counts: an empty last key reports false even if older entries hold
        /// keys.
        /// </summary>
        public bool IsKeyDataExist()
        {
            return mKeyList.Count > 0 && !String.IsNullOrEmpty(mKeyList.Last().APIKey);
        }

        /// <summary>
        /// Rejects a null or empty key. It always writes recordId 1, so the table keeps one key row
        /// that each save overwrites, while the list grows by one entry per save and GetApiKey
        /// returns the newest. The entry is added to the list even if the database write then
        /// fails.
        /// </summary>
        public bool SaveApiKey(string key)
        {
            bool result = false;

            if (String.IsNullOrEmpty(key)) return result;

            KeyData keyData = new KeyData();
            keyData.RecordID = 1;
            keyData.APIKey = key;

            mKeyList.Add(keyData);
            result = UpsertDBFromData(keyData);
            return result;
        }

        /// <summary>
        /// Returns "" when no key has been loaded or saved.
        /// </summary>
        public string GetApiKey()
        {
            string key = "";
            if (mKeyList.Count > 0) key = mKeyList.Last().APIKey;
            return key;
        }

        #endregion

        #region Public member functions(SQLiteHelper accessor)

        /// <summary>
        /// Takes the branch that matches the exact runtime type, so a subclass of KeyData or
        /// StateData falls into the unsupported branch, and null also returns false. Each supported
        /// branch begins a named immediate transaction, gets a cursor for the upsert, resets it,
        /// binds the values in placeholder order, steps once, closes the cursor and commits. The
        /// result is true only if BEGIN, the cursor, the step and the commit all succeed.
        /// </summary>
        public bool UpsertDBFromData<T>(T data)
        {
            bool result = false;

            if (data == null) return result;

            try
            {
                if (data.GetType() == typeof(KeyData))
                {   // API Keyデータ
                    var keyData = (KeyData)((object)data);

                    result = mSqlHelper.ExecuteQuery("BEGIN IMMEDIATE TRANSACTION upsert_keydata");
                    if (!result) return result;

                    var cursor = mSqlHelper.GetQueryCursor(QueryKeyRecordUpsert);
                    result = (cursor != null);
                    if (!result) return result;

                    // Every branch resets the cursor before binding.
                    cursor.Reset();

                    // Binding indices are 1-based, as in SQLite, and bindId goes up after each
                    // bind, so the positions are 1 recordId, 2 key for insert, 3 key for update
                    // and 4 recordId for WHERE.
                    int bindId = 1;

                    cursor.BindInt(bindId, keyData.RecordID);
                    bindId++;
                    cursor.BindText(bindId, keyData.APIKey);
                    bindId++;
                    cursor.BindBlob(bindId, System.Text.Encoding.UTF8.GetBytes(keyData.APIKey));
                    bindId++;
                    cursor.BindInt(bindId, keyData.RecordID);

                    // Step runs the statement once, and its success is ANDed with the earlier
                    // result before COMMIT is added.
                    result &= cursor.Step();

                    cursor.Close();

                    result &= mSqlHelper.ExecuteQuery("COMMIT TRANSACTION upsert_keydata");

                } else if (data.GetType() == typeof(StateData))
                {   // 回答状態データ
                    var stateData = (StateData)((object)data);

                    result = mSqlHelper.ExecuteQuery("BEGIN IMMEDIATE TRANSACTION upsert_statedata");
                    if (!result) return result;

                    var cursor = mSqlHelper.GetQueryCursor(QueryStateRecordUpsert);
                    result = (cursor != null);
                    if (!result) return result;

                    cursor.Reset();

                    int bindId = 1;

                    // Positions 1 to 8 fill the insert values, 9 to 15 repeat the seven fields for
                    // the SET clause, and 16 is recordId for WHERE; binding in a different order
                    // would write fields into the wrong columns.
                    cursor.BindInt(bindId, stateData.RecordID);
                    bindId++;

                    cursor.BindInt(bindId, stateData.StyleValue);
                    bindId++;
                    cursor.BindInt(bindId, stateData.LangValue);
                    bindId++;
                    cursor.BindInt(bindId, stateData.TempValue);
                    bindId++;
                    cursor.BindInt(bindId, stateData.CheckValue);
                    bindId++;
                    cursor.BindText(bindId, stateData.LastInput);
                    bindId++;
                    cursor.BindText(bindId, stateData.LastOutput);
                    bindId++;
                    cursor.BindText(bindId, stateData.LastSummary);
                    bindId++;

                    // This second run of the same fields fills the ON CONFLICT SET placeholders.
                    cursor.BindInt(bindId, stateData.StyleValue);
                    bindId++;
                    cursor.BindInt(bindId, stateData.LangValue);
                    bindId++;
                    cursor.BindInt(bindId, stateData.TempValue);
                    bindId++;
                    cursor.BindInt(bindId, stateData.CheckValue);
                    bindId++;
                    cursor.BindText(bindId, stateData.LastInput);
                    bindId++;
                    cursor.BindText(bindId, stateData.LastOutput);
                    bindId++;
                    cursor.BindText(bindId, stateData.LastSummary);
                    bindId++;

                    cursor.BindInt(bindId, stateData.RecordID);

                    result &= cursor.Step();

                    cursor.Close();

                    result &= mSqlHelper.ExecuteQuery("COMMIT TRANSACTION upsert_statedata");

                } else if (data.GetType() == typeof(UsageData))
                {   // 使用量データ
                    var usageData = (UsageData)((object)data);

                    result = mSqlHelper.ExecuteQuery("BEGIN IMMEDIATE TRANSACTION upsert_usagedata");
                    if (!result) return result;

                    var cursor = mSqlHelper.GetQueryCursor(QueryUsageRecordUpsert);
                    result = (cursor != null);
                    if (!result) return result;

                    cursor.Reset();

                    int bindId = 1;

                    // Positions 1 to 4 are the insert values, 5 to 7 the SET values and 8 recordId
                    // for WHERE.
                    cursor.BindInt(bindId, usageData.RecordID);
                    bindId++;
                    cursor.BindText(bindId, usageData.Date);
                    bindId++;
                    cursor.BindInt(bindId, usageData.InputToken);
                    bindId++;
                    cursor.BindInt(bindId, usageData.OutputToken);
                    bindId++;
                    cursor.BindText(bindId, usageData.Date);
                    bindId++;
                    cursor.BindInt(bindId, usageData.InputToken);
                    bindId++;
                    cursor.BindInt(bindId, usageData.OutputToken);
                    bindId++;
                    cursor.BindInt(bindId, usageData.RecordID);

                    result &= cursor.Step();

                    cursor.Close();
                    result &= mSqlHelper.ExecuteQuery("COMMIT TRANSACTION upsert_usagedata");

                } else if (data.GetType() == typeof(KeyValuePair<string, string>))
                {   // プロパティ詳細設定状態データ
                    // SavePropDatas writes each Properties entry through this branch; because key
                    // is the primary key, saving an existing key replaces its value.
                    var propData = (KeyValuePair<string, string>)((object)data);

                    result = mSqlHelper.ExecuteQuery("BEGIN IMMEDIATE TRANSACTION upsert_propdata");
                    if (!result) return result;

                    var cursor = mSqlHelper.GetQueryCursor(QueryPropertiesRecordUpsert);
                    result = (cursor != null);
                    if (!result) return result;

                    cursor.Reset();

                    int bindId = 1;

                    // Positions are 1 key and 2 value for insert, 3 value for SET, and 4 key for
                    // WHERE.
                    cursor.BindText(bindId, propData.Key);
                    bindId++;
                    cursor.BindText(bindId, propData.Value);
                    bindId++;
                    cursor.BindText(bindId, propData.Value);
                    bindId++;
                    cursor.BindText(bindId, propData.Key);

                    result &= cursor.Step();

                    cursor.Close();
                    result &= mSqlHelper.ExecuteQuery("COMMIT TRANSACTION upsert_propdata");

                } else
                {   // 上記以外のデータ

                    // 未対応
                }
            } catch
            {
                // Any exception from casting, binding or executing a statement becomes a false
                // result instead of going to the caller.
                result = false;
            }

            return result;
        }
        #endregion

        #region Public member functions(Database accessor)

        /// <summary>
        /// Returns 0 both when disconnected and when the cursor is null, so 0 alone does not tell
        /// an empty table from a failure. Column 0 is read straight from the new cursor, as
        /// ConnectDB does with its count queries.
        /// </summary>
        public int GetKeyCount()
        {
            int count = 0;

            // チェック
            if (!IsDBConnected()) return count;

            var cursor = mSqlHelper.GetQueryCursor("SELECT COUNT(*) FROM keydata");
            if (cursor == null) return count;

            count = cursor.GetInt(0);
            cursor.Close();

            return count;
        }

        /// <summary>
        /// Works the same way as GetKeyCount, on statedata.
        /// </summary>
        public int GetStateCount()
        {
            int count = 0;

            // チェック
            if (!IsDBConnected()) return count;

            var cursor = mSqlHelper.GetQueryCursor("SELECT COUNT(*) FROM statedata");
            if (cursor == null) return count;

            count = cursor.GetInt(0);
            cursor.Close();

            return count;
        }

        /// <summary>
        /// Works the same way as GetKeyCount, on usagedata.
        /// </summary>
        public int GetUsageCount()
        {
            int count = 0;

            // チェック
            if (!IsDBConnected()) return count;

            var cursor = mSqlHelper.GetQueryCursor("SELECT COUNT(*) FROM usagedata");
            if (cursor == null) return count;

            count = cursor.GetInt(0);
            cursor.Close();

            return count;
        }

        /// <summary>
        /// Does not check the connection itself; LoadUserData checks it before calling. Returns an
        /// empty list when the query gives no cursor or no rows.
        /// </summary>
        public List<KeyData> GetKeyDatas()
        {
            List<KeyData> list = new List<KeyData>();

            var cursor = mSqlHelper.GetQueryCursor(QueryKeyRecordsSelect);
            if ((cursor == null) || (!cursor.ExistRow())) { cursor?.Close(); return list; }

            // Rewinds after the ExistRow probe, so the MoveToNext loop visits every row from the
            // first.
            cursor.MoveToBeforeFirst();
            while (cursor.MoveToNext())
            {   // 該当データ
                KeyData keyData = new KeyData();
                // Indices follow the column order of QueryKeyRecordsSelect, and the key column is
                // read back as a string.
                keyData.RecordID = cursor.GetInt(0);
                keyData.APIKey = cursor.GetString(1);

                // store
                list.Add(keyData);
            }

            cursor.Close();
            return list;
        }

        /// <summary>
        /// Same pattern as GetKeyDatas; the eight indices follow QueryStateRecordsSelect.
        /// </summary>
        public List<StateData> GetStateDatas()
        {
            List<StateData> list = new List<StateData>();

            var cursor = mSqlHelper.GetQueryCursor(QueryStateRecordsSelect);
            if ((cursor == null) || (!cursor.ExistRow())) { cursor?.Close(); return list; }

            cursor.MoveToBeforeFirst();
            while (cursor.MoveToNext())
            {   // 該当データ
                StateData stateData = new StateData();
                stateData.RecordID = cursor.GetInt(0);
                stateData.StyleValue = cursor.GetInt(1);
                stateData.LangValue = cursor.GetInt(2);
                stateData.TempValue = cursor.GetInt(3);
                stateData.CheckValue = cursor.GetInt(4);
                stateData.LastInput = cursor.GetString(5);
                stateData.LastOutput = cursor.GetString(6);
                stateData.LastSummary = cursor.GetString(7);

                // store
                list.Add(stateData);
            }

            cursor.Close();
            return list;
        }

        /// <summary>
        /// Same pattern as GetKeyDatas, with the four columns of QueryUsageRecordsSelect.
        /// </summary>
        public List<UsageData> GetUsageDatas()
        {
            List<UsageData> list = new List<UsageData>();

            var cursor = mSqlHelper.GetQueryCursor(QueryUsageRecordsSelect);
            if ((cursor == null) || (!cursor.ExistRow())) { cursor?.Close(); return list; }

            cursor.MoveToBeforeFirst();
            while (cursor.MoveToNext())
            {   // 該当データ
                UsageData usageData = new UsageData();
                usageData.RecordID = cursor.GetInt(0);
                usageData.Date = cursor.GetString(1);
                usageData.InputToken = cursor.GetInt(2);
                usageData.OutputToken = cursor.GetInt(3);

                // store
                list.Add(usageData);
            }

            cursor.Close();
            return list;
        }

        #endregion

        #region Private member function(Database accessor)

        /// <summary>
        /// Fills a new PropData from propdata rows; because key is the table's primary key, each
        /// key arrives once.
        /// </summary>
        private PropData GetPropDatas()
        {
            PropData dict = new PropData();

            var cursor = mSqlHelper.GetQueryCursor(QueryPropertiesRecordsSelect);
            if ((cursor == null) || (!cursor.ExistRow())) { cursor?.Close(); return dict; }

            cursor.MoveToBeforeFirst();
            while (cursor.MoveToNext())
            {   // 該当データ
                string key = cursor.GetString(0);
                string value = cursor.GetString(1);
                dict.Add(key, value);
            }

            cursor.Close();
            return dict;
        }

        /// <summary>
        /// Upserts each Properties entry in its own transaction and stops at the first failure,
        /// keeping the earlier entries saved and skipping the rest; an empty collection returns
        /// true. Each item reaches the propdata branch only if its runtime type is exactly
        /// KeyValuePair&lt;string, string&gt;.
        /// </summary>
        public bool SavePropDatas()
        {
            foreach (var item in Properties)
            {
                if (!UpsertDBFromData(item))
                {
                    return false;
                }
            }

            return true;
        }

        #endregion
    }

}
