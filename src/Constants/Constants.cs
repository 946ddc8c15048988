/*
 * Holds application-wide settings: fixed application values, file and folder paths that are worked
 * out when first read, and a text log kept in memory. Each Path getter stores its result in a
 * private static field the first time it is read. An empty string in that field means the value
 * has not been worked out yet. Several paths are built on others: the cache folder and the user
 * database sit under APP_DATA_FOLDER_PATH, and the executable path sits under MODULE_FOLDER_PATH.
 * Log gathers entries in one shared StringBuilder until ClearLog empties it.
 */
namespace AITranslate.Constants {
    /// <summary>
    /// アプリケーション定義クラス
    /// </summary>
    public class App {
        /// <summary>
        /// アプリケーション名
        /// </summary>
        public static readonly string APP_NAME = "翻訳 Powered by ChatGPT";
        /// <summary>
        /// コピーライト
        /// </summary>
        public static readonly string APP_COPYRIGHT = "(C) 2001-2023 ロゴヴィスタ株式会社";
        /// <summary>
        /// コード識別子
        /// </summary>
        public static readonly string APP_CODE = "AITranslate";
        /// <summary>
        /// アプリケーションMutex
        /// </summary>
        public static readonly string APP_MUTEX_NAME = "AITranslateMutexName";
        /// <summary>
        /// アプリケーションバージョン
        /// </summary>
        public static string APP_VERSION => System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

        /// <summary>
        /// ガイドURL
        /// </summary>
        public static readonly string APP_GUIDE_URL = "https://www.dalletia.co.jp/RENRARIA/information/support/manual/gpt/index.html";
    }

    /// <summary>
    /// パス定義クラス
    /// </summary>
    public class Path {
        /// <summary>
        /// モジュール配置フォルダパス
        /// </summary>
        public static string MODULE_FOLDER_PATH {
            get {
                // RegHelper is called only while the stored value is empty, so if it returns an
                // empty string the lookup runs again on the next read.
                if(module_path.Length == 0) module_path = new Helper.RegHelper().GetProductInstallPath();
                return module_path;
            }
        }
        /// <summary>
        /// WebView2ランタイム配置フォルダパス
        /// </summary>
        public static string WEBVIEW2_RUNTIME_FOLDER_PATH {
            get {
                // Returns a relative folder name, not an absolute path; it is never combined with
                // MODULE_FOLDER_PATH here.
                return webview2_runtime_folder_path;
            }
        }
        /// <summary>
        /// アプリケーション設定ファイル保存フォルダパス
        /// </summary>
        public static string APP_DATA_FOLDER_PATH {
            get {
                // The roaming ApplicationData folder plus a fixed two-level subfolder, stored on
                // first read.
                if (app_data_folder_path.Length == 0) app_data_folder_path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData)
                    + "\\DalleTia_Corp\\AITranslate";
                // The folder check runs on every read, not only the first, so a folder deleted
                // while the program runs is created again; CreateDirectory also creates any
                // missing parent folders.
                if (!System.IO.Directory.Exists(app_data_folder_path)) System.IO.Directory.CreateDirectory(app_data_folder_path);
                return app_data_folder_path;
            }
        }
        /// <summary>
        /// WebView2キャッシュデータファイル保存フォルダパス
        /// </summary>
        public static string WEBVIEW2_CACHE_DATA_FOLDER_PATH {
            get {
                // Reading APP_DATA_FOLDER_PATH first makes sure the parent folder exists, then
                // this subfolder is checked and created on every read.
                if (webview2_cache_data_folder_path.Length == 0) webview2_cache_data_folder_path = APP_DATA_FOLDER_PATH + "\\WebView2";
                if (!System.IO.Directory.Exists(webview2_cache_data_folder_path)) System.IO.Directory.CreateDirectory(webview2_cache_data_folder_path);
                return webview2_cache_data_folder_path;
            }
        }
        /// <summary>
        /// ユーザデータファイル保存フォルダパス
        /// </summary>
        public static string USER_DATA_DB_PATH {
            get {
                // Unlike the getters above, the folder check runs only when the value is first
                // worked out; later reads return the stored path even if the folder has since been
                // removed.
                if (user_data_db_path.Length == 0) {
                    user_data_db_path = APP_DATA_FOLDER_PATH + "\\UserData";
                    if (!System.IO.Directory.Exists(user_data_db_path)) System.IO.Directory.CreateDirectory(user_data_db_path);
                    // The file name is added only after the folder has been created, so the stored
                    // value is the database file path, not its folder.
                    user_data_db_path += "\\user_data.db";
                }
                return user_data_db_path;
            }
        }
        /// <summary>
        /// ライセンスチェックモジュールパス
        /// </summary>
        public static string LICENSE_KICKER_PATH {
            get {
                // The file's existence is not checked. If MODULE_FOLDER_PATH returns "", the
                // result is just a backslash and the file name; that value is not empty, so it
                // stays stored for good.
                if(license_kicker_path.Length == 0) license_kicker_path = MODULE_FOLDER_PATH + "\\AIGPTSCW.exe";
                return license_kicker_path;
            }
        }

        /// <summary>
        /// 埋め込みリソースのルート
        /// </summary>
        public static string RESOURCE_ROOT_PATH {
            get { return "AITranslate.Resources"; }
        }
        /// <summary>
        /// 埋め込みリソース文字列のルート
        /// </summary>
        public static string RESOURCE_STRING_PATH {
            // For example "AITranslate.Resources.string", used as the start of embedded resource
            // names.
            get { return RESOURCE_ROOT_PATH + ".string"; }
        }
        /// <summary>
        /// 埋め込みリソースアイコンのルート
        /// </summary>
        public static string RESOURCE_ICON_PATH {
            get { return RESOURCE_ROOT_PATH + ".icon"; }
        }
        /// <summary>
        /// 埋め込みリソース画像ルート
        /// </summary>
        public static string RESOURCE_IMAGE_PATH {
            get { return RESOURCE_ROOT_PATH + ".image"; }
        }

        /// <summary>
        /// Each of these fields starts as "", which tells its getter the path has not been worked
        /// out yet.
        /// </summary>
        private static string module_path = "";
        private static readonly string webview2_runtime_folder_path = "Microsoft.WebView2";

        private static string app_data_folder_path = "";
        private static string webview2_cache_data_folder_path = "";
        private static string user_data_db_path = "";

        private static string license_kicker_path = "";
    }

    /// <summary>
    /// ログユーティリティ
    /// </summary>
    public class Log {
        /// <summary>
        /// テキスト追加
        /// </summary>
        /// <param name="text"></param>
        public static void AddLog(string text) {
            // Null or empty text is ignored, so no blank entry or doubled separator is added.
            if(string.IsNullOrEmpty(text)) return;
            if(LOG == null) LOG = new System.Text.StringBuilder();
            // A separator goes only between entries: AddLog("a") then AddLog("b") gives "a;\r\nb".
            if(LOG.Length > 0) LOG.Append(";\r\n");
            LOG.Append(text);
        }
        /// <summary>
        /// テキスト取得
        /// </summary>
        /// <returns></returns>
        public static string GetLog() {
            // Returns "" rather than null when nothing has been logged, or after a clear.
            if(LOG == null || LOG.Length == 0) return "";
            return LOG.ToString();
        }
        /// <summary>
        /// テキストクリア
        /// </summary>
        public static void ClearLog() {
            // The builder is kept and only emptied, so the next AddLog sees Length 0 and adds no
            // leading separator.
            if (LOG != null) LOG.Clear();
        }

        private static System.Text.StringBuilder LOG = null;
    }
}
