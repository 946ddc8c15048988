/*
 * Prepares a WPF WebView2 control against one runtime environment, created once from fixed runtime
 * and cache folders and shared by all controls. It then turns off browser accelerator keys,
 * developer tools, the status bar and the built-in error page.
 */
namespace AITranslate.Utils
{
    using AITranslate.Constants;
    using Microsoft.Web.WebView2.Core;
    using Microsoft.Web.WebView2.Wpf;
    using System;

    public class WebView2Utils
    {
        // WebView2ランタイム用環境データ
        private static CoreWebView2Environment environment = null;

        /// <summary>
        /// Because it is async void, callers cannot await it; the control may not be ready when the
        /// call returns, and exceptions from CreateAsync or EnsureCoreWebView2Async are not passed
        /// back to the caller. A control that already has a CoreWebView2 is skipped. The
        /// environment stays in the static field, so every later control uses the same runtime and
        /// cache folders.
        /// </summary>
        public static async void InitializeWebView2Environment(WebView2 webView2)
        {
            // チェック
            if (webView2.CoreWebView2 != null) return;

            // WebView2ランタイム初期化
            if (environment == null)
                environment = await CoreWebView2Environment.CreateAsync(Path.WEBVIEW2_RUNTIME_FOLDER_PATH, Path.WEBVIEW2_CACHE_DATA_FOLDER_PATH);

            // ブラウザ環境初期化
            await webView2.EnsureCoreWebView2Async(environment);

            // 初期化確認
            if (webView2.CoreWebView2 != null)
            {
                // 無効化（戻る・進む等のアクセラレータ。F5,Ctrl+F5などのリロード）
                webView2.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;
                // 無効化（開発者ツール）
                webView2.CoreWebView2.Settings.AreDevToolsEnabled = false;
                // 無効化（ステータスバー）
                webView2.CoreWebView2.Settings.IsStatusBarEnabled = false;
                // 無効化（組み込みのエラーページの表示切り替え）
                webView2.CoreWebView2.Settings.IsBuiltInErrorPageEnabled = false;
            }

            return;
        }

    }

}
