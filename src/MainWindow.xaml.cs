/*
 * Hosts a WebView2 page that receives the stored API key, and makes that page usable only after
 * license and key checks. The constructor prepares the WebView2 environment and a MainManager.
 * Once the window has loaded, StartApplication runs the license check, asks for a key through
 * APIKeyWindow if none is stored, enables or disables the web view, restores the saved window
 * bounds and asks an external checker about updates. When WebView2 finishes initializing, the
 * context menu is trimmed and the base HTML is loaded. A navigation to the custom key scheme is
 * cancelled and answered by injecting the key through setKey, and closing the window saves its
 * bounds and state.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;


namespace AITranslate
{
    using Constants;
    using Data;
    using Helper;
    using Manager;
    using Utils;

    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        // コードビハインドからアクセス可能なMainWindowのインスタンス
        public static MainWindow Window { get { return (MainWindow)System.Windows.Application.Current.MainWindow; } }

        // コードビハインドからアクセス可能なMainManagerのインスタンス
        public static MainManager Manager { get { return Window.mManager; } }

        ///////////////////////////////////////////////////////////////////////////////////////////
        /// Local
        ///////////////////////////////////////////////////////////////////////////////////////////
        // ウインドウ処理のマネージャークラス
        private MainManager mManager = null;

        // 右クリックコンテキストメニューでコピー・貼り付けのみ動作させる項目リスト
        private readonly string[] CONTEXT_AVAILABLE_ITEMS = new string[] { "undo", "redo", "cut", "copy", "paste", "pasteAndMatchStyle", "selectAll" };

        ///////////////////////////////////////////////////////////////////////////////////////////
        /// ここからメソッド
        ///////////////////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// コンストラクター
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            // WebView2Runtime の初期化作業
            WebView2Utils.InitializeWebView2Environment(webview);

            // データマネージャの生成
            mManager = new MainManager();

            // タイトルをセット
            Title = Constants.App.APP_NAME;
        }

        /// <summary>
        /// 立ち上がった初回の処理
        /// </summary>
        private void StartApplication()
        {
            // Runs from Window_Loaded. The web view is enabled only when the license check passes
            // and a key is either already stored or registered through the dialog. If the dialog
            // is closed without success, the window still opens with its saved bounds, but the
            // view stays disabled.
            bool isStartEnabled = false;
            // 著作権・ライセンスチェック
            if (mManager.CheckAndRequestLicense())
            {
                // 保存された鍵データがない場合はキー登録画面を出す
                if (mManager.IsKeyDataExist())
                {
                    isStartEnabled = true;
                }
                else
                {
                    // キー登録画面を呼び出す
                    APIKeyWindow w = new APIKeyWindow();
                    // Owner ties the modal key dialog to this window.
                    w.Owner = this;
                    bool? result = w.ShowDialog();
                    // ShowDialog returns true only when APIKeyWindow set DialogResult after a
                    // successful key test; null or false leaves the view disabled.
                    if (result.HasValue && result.Value)
                    {
                        isStartEnabled = true;
                    }
                }
            }

            // IsEnabled only governs user interaction; the page itself may still load while the
            // view is disabled.
            webview.IsEnabled = isStartEnabled;

            // 終了時のウインドウ状態を読み込む
            LoadWindowPosition();

            // アップデートチェック機能を呼び出す
            if (CallUpdateChecker())
            {
                // Shown only when the checker process exited with code 1; a Yes answer starts the
                // checker in update mode.
                var result = System.Windows.MessageBox.Show("本製品の新しいアップデータが公開されています。\r\n製品インフォメーションを起動して、アップデータの入手を行いますか?",
                        "製品アップデータのお知らせ", System.Windows.MessageBoxButton.YesNo);
                if (result == System.Windows.MessageBoxResult.Yes)
                {
                    ShowUpdateChecker();
                }
            }
        }

        /// <summary>
        /// 終了時のウインドウ状態を読みだし、ウインドウ描画に反映
        /// </summary>
        private void LoadWindowPosition()
        {
            // Without a manager or loaded properties, the size and position from the XAML are
            // kept.
            if (mManager == null || mManager.Properties == null) return;

            // キーが取得できず読み込めない場合や、変数が破損してdoubleに変換できない場合はデフォルトの座標・サイズにしておく
            double left = PropData.MainWindow_Left_Init, top = PropData.MainWindow_Top_Init, width = PropData.MainWindow_Width_Init, height = PropData.MainWindow_Height_Init;

            // 読み出せている（初回起動ではない）場合、読み出した座標・サイズで上書きしておく
            if (mManager.Properties.ContainsKey(PropData.MainWindow_Left))
            {
                // A stored Left key is taken to mean that a previous run saved all the values.
                // Each value that fails to parse falls back to its own default: a stored width of
                // "abc" becomes the default width, while a valid stored left is kept.
                if (!double.TryParse(mManager.Properties[PropData.MainWindow_Left], out left)) left = PropData.MainWindow_Left_Init;
                if (!double.TryParse(mManager.Properties[PropData.MainWindow_Top], out top)) top = PropData.MainWindow_Top_Init;
                if (!double.TryParse(mManager.Properties[PropData.MainWindow_Width], out width)) width = PropData.MainWindow_Width_Init;
                if (!double.TryParse(mManager.Properties[PropData.MainWindow_Height], out height)) height = PropData.MainWindow_Height_Init;
            }

            // 座標やサイズの範囲チェックし、問題があれば調整
            CheckAndAdjustWindowPositionAndSize(ref left, ref top, ref width, ref height);

            // ウインドウ座標・サイズを反映
            this.Left = left;
            this.Top = top;
            this.Width = width;
            this.Height = height;
            if (mManager.Properties.ContainsKey(PropData.MainWindow_Left))
            {
                string windowState = mManager.Properties[PropData.MainWindow_State];
                // Compared with the enum name written by SaveWindowPosition; any other text
                // restores Normal.
                if (windowState == WindowState.Maximized.ToString()) WindowState = WindowState.Maximized;
                else if (windowState == WindowState.Minimized.ToString()) WindowState = WindowState.Minimized;
                else WindowState = WindowState.Normal;
            }
        }

        /// <summary>
        /// 座標やサイズの範囲チェックし、問題があれば調整
        /// </summary>
        /// <param name="left"></param>
        /// <param name="top"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        private void CheckAndAdjustWindowPositionAndSize(ref double left, ref double top, ref double width, ref double height)
        {
            // 最大サイズの調整: 画面サイズを超えないようにする
            double screenX = 0.0, screenY = 0.0, screenWidth = 0.0, screenHeight = 0.0;
            // Limits come from one rectangle enclosing all monitors, so a position that lies
            // inside that rectangle but between monitors is accepted.
            GetVirtualScreenBounds(ref screenX, ref screenY, ref screenWidth, ref screenHeight);
            // Size is reduced first, so that the position checks below can always fit the whole
            // window inside the bounds.
            if (width > screenWidth) width = screenWidth;
            if (height > screenHeight) height = screenHeight;

            // 左位置の調整
            if (left < screenX) left = screenX;
            else if (left + width > screenX + screenWidth) left = screenX + screenWidth - width;
            // Same rule as for the horizontal axis: with a virtual screen from 0 to 1080 high and
            // a height of 600, a saved top of 700 gives 700+600 > 1080 and becomes 480, and a top
            // of -20 becomes 0.
            if (top < screenY) top = screenY;
            else if (top + height > screenY + screenHeight) top = screenY + screenHeight - height;
        }

        /// <summary>
        /// ウインドウが有効な表示エリアを見つけるために仮想スクリーンサイズを取得
        /// </summary>
        /// <param name="left"></param>
        /// <param name="top"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        private void GetVirtualScreenBounds(ref double left, ref double top, ref double width, ref double height)
        {
            // Starts as a zero-size rectangle at the origin rather than Rect.Empty, so the union
            // always contains the point (0,0) as well as every screen.
            System.Windows.Rect virtualScreenBounds = new System.Windows.Rect();

            // Get the combined bounds of all screens
            foreach (Screen screen in Screen.AllScreens)
            {
                System.Windows.Rect screenBounds = new System.Windows.Rect(screen.Bounds.Left, screen.Bounds.Top, screen.Bounds.Width, screen.Bounds.Height);
                // Grows the rectangle to cover each screen in turn; the result is the bounding box
                // of all monitors together.
                virtualScreenBounds = System.Windows.Rect.Union(virtualScreenBounds, screenBounds);
            }
            left = virtualScreenBounds.Left;
            top = virtualScreenBounds.Top;
            width = virtualScreenBounds.Width;
            height = virtualScreenBounds.Height;
        }

        /// <summary>
        /// ウインドウ状態を保存
        /// </summary>
        private void SaveWindowPosition()
        {
            // Stored as strings in the manager's property dictionary; LoadWindowPosition parses
            // them back with double.TryParse.
            mManager.Properties[PropData.MainWindow_Left] = this.Left.ToString();
            mManager.Properties[PropData.MainWindow_Top] = this.Top.ToString();
            mManager.Properties[PropData.MainWindow_Width] = this.Width.ToString();
            mManager.Properties[PropData.MainWindow_Height] = this.Height.ToString();
            string windowState = this.WindowState.ToString();
            // A minimized window is saved as Normal, so the next launch never starts minimized.
            if (WindowState == WindowState.Minimized) windowState = WindowState.Normal.ToString();
            mManager.Properties[PropData.MainWindow_State] = windowState;

            // Writes the properties out through the manager; runs on every close through
            // Window_Closing.
            mManager.SavePropDatas();
        }

        /// <summary>
        /// 新バージョンの有無をチェッカーモジュールに問い合わせる
        /// </summary>
        /// <returns>新バージョンがある場合は true</returns>
        private bool CallUpdateChecker()
        {
            // Exit code 1 means an update exists. Any other code, an empty checker path or a
            // failure to start counts as no update.
            int result = 0;

            string checkerPath = (new RegHelper()).GetCheckerModulePath();
            if (!string.IsNullOrEmpty(checkerPath))
            {
                try
                {
                    Process p = new Process();
                    p.StartInfo.FileName = checkerPath;
                    p.StartInfo.Arguments = "CALL_HAS_TRANSLATOR_UPDATE " + Constants.App.APP_CODE;
                    p.Start();
                    // Blocks the UI thread during startup until the checker exits.
                    p.WaitForExit();
                    result = p.ExitCode;
                    p.Dispose();
                }
                catch (System.Exception)
                {
                    result = 0;
                }
            }
            return result == 1;
        }

        /// <summary>
        /// 製品インフォメーションを起動して、アップデータの入手を呼び出す
        /// </summary>
        private void ShowUpdateChecker()
        {
            // Starts the checker with CALL_UPDATE and does not wait for it; failures to start are
            // ignored.
            string checkerPath = (new RegHelper()).GetCheckerModulePath();
            if (!string.IsNullOrEmpty(checkerPath))
            {
                try
                {
                    ProcessStartInfo psi = new ProcessStartInfo();
                    psi.FileName = checkerPath;

                    psi.Arguments = "CALL_UPDATE";
                    // Process.Start can return null when no new process is started, hence the
                    // null-conditional Dispose.
                    Process.Start(psi)?.Dispose();
                }
                catch (System.Exception)
                {
                }
            }
        }

        // コンテキストメニューのスキップ処理
        private void SetCustomContextMenu()
        {
            // WebView2 の初期化が完了していない場合は何もしない
            if (webview.CoreWebView2 == null) return;

            // WebView2へのカスタムコンテキストメニューのセット
            webview.CoreWebView2.ContextMenuRequested += delegate (object sender, CoreWebView2ContextMenuRequestedEventArgs args)
            {
                // 右クリックで表示するものは編集用の項目だけにする
                IList<CoreWebView2ContextMenuItem> menuList = args.MenuItems;
                CoreWebView2ContextMenuTargetKind kind = args.ContextMenuTarget.Kind;
                // Page and selected-text targets keep only editing entries; links, images and any
                // other target get an empty menu.
                if (kind == CoreWebView2ContextMenuTargetKind.Page || kind == CoreWebView2ContextMenuTargetKind.SelectedText)
                {
                    // ページまたは選択テキスト上で右クリックされた場合、編集項目だけに絞り込む
                    for (int i = menuList.Count - 1; i >= 0; i--)
                    {
                        // Walks from the end so that removing an item does not shift the indices
                        // still to be visited.
                        if (!CONTEXT_AVAILABLE_ITEMS.Contains(menuList[i].Name)) menuList.RemoveAt(i);
                    }
                }
                else
                {
                    // それ以外の対象上で右クリックされた場合、メニューを削除
                    menuList.Clear();
                }
            };
        }

        /// <summary>
        /// Called from the initialization handler once CoreWebView2 exists. The HTML comes from an
        /// embedded resource string; an empty or missing resource leaves the view on its current
        /// page.
        /// </summary>
        public void LoadBaseHtml()
        {
            // ネット接続でAPI取得ができてないとメインのHtmlは機能しない
            bool isStartEnabled = mManager.IsKeyDataExist() && mManager.IsLicensed();

            // Html文字列を読み込んで、呼び出す
            string htmlText = ResourceUtils.GetResourceString(Constants.Path.RESOURCE_STRING_PATH + ".Base.html");
            if (!string.IsNullOrEmpty(htmlText)) webview.CoreWebView2.NavigateToString(htmlText);
        }

        // ローカル上のHTMLからカスタム交換スキーマでhrefをセットしてキーを要求する
        private const string AcceptableScheme = "scheme:lv.trans.key.get";

        /// <summary>
        /// カスタム交換スキーマに対応するURLへのアクセスで、これに当てはまる場合はキー文字列を画面へ送信する
        /// </summary>
        /// <param name="uri"></param>
        private bool AnalyzeUrl(string uri)
        {
            // Matches the scheme text anywhere in the URI; any matching address triggers SendKey
            // and is reported as handled.
            if (uri.Contains(AcceptableScheme))
            {
                SendKey();
                return true;
            }
            return false;
        }

        public void SendKey()
        {
            // Before WebView2 is initialized there is no page to receive the key, so nothing is
            // sent.
            if (webview.CoreWebView2 == null) return;

            string key = Manager.GetApiKey();
            // Backslashes are escaped first so the escapes added afterwards for quotes and line
            // breaks are not doubled; this lets the key sit inside a single-quoted script literal.
            // A null key is sent as an empty string.
            string escapedKey = (key ?? "").Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
            // Calls the page's setKey function without awaiting the script's result.
            webview.ExecuteScriptAsync("setKey('" + escapedKey + "');");

        }

        ///////////////////////////////////////////////////////////////////////////////////////////
        /// Events
        ///////////////////////////////////////////////////////////////////////////////////////////
        private void Webview_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            // If initialization fails, neither the menu filter nor the page is set up.
            if (e.IsSuccess)
            {
                // Html画面で右クリックコンテキストメニューの表示で使う項目をセット
                SetCustomContextMenu();

                // 検索用のBaseHtmlを呼び出す
                LoadBaseHtml();
            }
        }

        /// <summary>
        /// When AnalyzeUrl returns true the navigation is cancelled, so the current page stays
        /// loaded while the key is injected into it.
        /// </summary>
        private void Webview_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            // 特定アドレスにアクセスした場合、スキップする
            e.Cancel = AnalyzeUrl(e.Uri);
        }

        private void Webview_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {

        }

        /// <summary>
        /// Runs once the window is shown, so the dialogs opened by StartApplication have a visible
        /// owner.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // ウインドウ表示後の初回処理を行う
            StartApplication();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // ウインドウの状態を保存しておく
            SaveWindowPosition();
        }

        private void Menuitem_file_import_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Menuitem_file_export_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Menuitem_app_finish_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Menuitem_setting_apikey_Click(object sender, RoutedEventArgs e)
        {
            // キー登録画面を呼び出す
            APIKeyWindow w = new APIKeyWindow();
            w.Owner = this;
            w.ShowDialog();

            // Only the presence of a stored key is checked again here; the license is not
            // re-evaluated.
            webview.IsEnabled = mManager.IsKeyDataExist();
        }

        private void Menuitem_help_license_Click(object sender, RoutedEventArgs e)
        {
            // 著作権・ライセンスチェック
            bool ret = mManager.CheckAndRequestLicense();
            // A failed license check disables the view; only a successful one shows the
            // confirmation message.
            webview.IsEnabled = ret;

            // メッセージ
            if (ret) System.Windows.MessageBox.Show("本製品はライセンス認証を完了しています。", "ライセンス認証の確認");
        }

        private void Menuitem_help_update_Click(object sender, RoutedEventArgs e)
        {
            ShowUpdateChecker();
        }

        private void Menuitem_help_version_Click(object sender, RoutedEventArgs e)
        {
            VersionWindow w = new VersionWindow();
            // Shown modeless and without an owner, so several version windows can be open at once.
            w.Show();
        }

        private void Menuitem_help_guide_Click(object sender, RoutedEventArgs e)
        {
            string url = Constants.App.APP_GUIDE_URL;
            Process.Start(url);
        }
    }
}
