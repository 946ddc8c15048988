/*
 * Checks an API key typed into this window by sending a small chat completion request with it as a
 * bearer token, and reports the outcome. The register button starts an async check. DoTestRequest
 * sorts the response text into success, quota limit or failure, and stores the key in mAPIKey only
 * on success. ShowAPIKeyTestResult then saves the key through the main window's manager, pushes it
 * to the web page and closes with DialogResult true, or shows an error message for the other
 * outcomes.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Navigation;

namespace AITranslate
{
    /// <summary>
    /// APIKeyWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class APIKeyWindow : Window
    {
        /// <summary>
        /// Failue covers every case that is neither a completion nor a quota error, including empty
        /// input, invalid keys and network exceptions.
        /// </summary>
        private enum APIKeyTestResult { Success, Failue, QuotaLimit }

        /// <summary>
        /// Holds the key that last passed the check; only DoTestRequest writes it, and
        /// ShowAPIKeyTestResult reads it when saving.
        /// </summary>
        private string mAPIKey = "";

        /// <summary>
        /// Result of the most recent check, written by CheckAPIKey and read by
        /// ShowAPIKeyTestResult.
        /// </summary>
        private APIKeyTestResult mAPIKeyTestResult = APIKeyTestResult.Failue;

        public APIKeyWindow()
        {
            InitializeComponent();
        }

        private void Button_register_Click(object sender, RoutedEventArgs e)
        {
            // APIキーの登録チェック処理を開始
            CheckAPIKey();
        }

        private async void CheckAPIKey()
        {
            // After the await, the continuation returns to the UI thread, which is why
            // ShowAPIKeyTestResult can show message boxes and set DialogResult.
            mAPIKeyTestResult = await DoTestRequest(textbox_key.Text);

            ShowAPIKeyTestResult();
        }

        private void ShowAPIKeyTestResult()
        {
            if (mAPIKeyTestResult == APIKeyTestResult.Success)
            {
                // APIキーを保存し、画面へ送信する
                MainWindow.Manager.SaveApiKey(mAPIKey);
                // Must come after SaveApiKey, because SendKey reads the key back through
                // Manager.GetApiKey rather than taking it as an argument.
                MainWindow.Window.SendKey();

                MessageBox.Show("ご入力いただいたAPIキーによる、ChatGPTへのアクセスに成功しました。" +
                                      "\r\n本画面は自動的に終了し、製品のメインメニューに移動します", "APIキーの登録が完了しました");

                // StartApplication treats a true DialogResult as the only sign that a key was
                // registered and enables the web view on it.
                DialogResult = true;
                Close();
            }
            else if (mAPIKeyTestResult == APIKeyTestResult.QuotaLimit)
            {
                MessageBox.Show("ご入力いただいたAPIキーによる、ChatGPTへのアクセスが利用限度の超過により中断されました。" +
                                        "\r\n無料版のAPIキーでは、料金または期間のどちらかが無料の上限に達している可能性があります。" +
                                        "\r\n有料版のAPIキーでは、設定されている限度額に達している可能性があります。" +
                                        "\r\n詳細な情報は、お客様がOpenAI社に登録されているアカウントへのログイン後、" +
                                        "\r\nAPIキー発行画面の[Usage（使用量）]メニューからご確認いただけます。", "APIキーの登録が完了できません");

                // DialogResult stays null, so the caller never receives true from this attempt.
                DialogResult = null;
            }
            else
            {
                MessageBox.Show("ご入力いただいたAPIキーによる、ChatGPTへのアクセスに失敗しました。" +
                                      "\r\nご入力中のAPIキーを、再度ご確認ください。" +
                                      "\r\n正しいAPIキーをご入力で、本メッセージが繰り返し表示される場合は、通信処理の問題等が考えられますので、少し時間をおいてから、再度［登録］ボタンのクリックをお試しください。", "APIキーの登録が完了できません");

                DialogResult = null;
            }
        }

        /// <summary>
        /// APIキーの成功失敗チェック。
        /// 引数で与えられたAPIキーをChatGPTのサーバーに送信して、正しいか否か(=成功か失敗か)を返す
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private async Task<APIKeyTestResult> DoTestRequest(string key)
        {
            // Default outcome; a null or empty key returns it at once, with no network call.
            var success = APIKeyTestResult.Failue;
            if (string.IsNullOrEmpty(key)) return success;

            try
            {
                // テスト用JSON文言
                string json =
                    "{" +
                        "\"model\":\"gpt-3.5-turbo\"," +
                        "\"max_tokens\":256," +
                        "\"temperature\":0," +
                        "\"messages\":[" +
                        "{\"role\":\"system\", \"content\":\"\"}," +
                        "{\"role\":\"user\", \"content\":\"これはプロンプトのテストです。「成功」という返信をお願いします。\"}]" +
                    "}";

                // Temperature 0 and a short fixed prompt keep the request small; only the type of
                // the response is inspected, not its text.
                var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
                using (HttpClient client = new HttpClient())
                {
                    // The key is sent only as a bearer token in the Authorization header.
                    client.DefaultRequestHeaders.Add("Authorization", "Bearer " + key);

                    // チェック用URLにアクセス
                    string url = "https://api.openai.com/v1/chat/completions";
                    // PostAsync does not throw on an error status code, so error bodies are read
                    // and classified like any other body.
                    HttpResponseMessage response = await client.PostAsync(url, content);
                    string result = await response.Content.ReadAsStringAsync();

                // 結果を判定
                // 「成功」 → Chat completions の応答
                // 「失敗」 → error メッセージ
                if (result.Contains("\"chat.completion\""))
                    {
                        // A body containing the chat.completion object type counts as success; an
                        // error body naming insufficient_quota becomes QuotaLimit; any other body,
                        // such as an invalid-key error, stays Failue.
                        success = APIKeyTestResult.Success;
                    }
                    else if (result.Contains("\"error\"") && result.Contains("\"insufficient_quota\""))
                    {
                        success = APIKeyTestResult.QuotaLimit;
                    }
                } // using HttpClient
            }
            catch (Exception)
            {
                // Any exception, such as a DNS failure, timeout or TLS error, maps to Failue, so
                // the user sees the generic retry message.
                success = APIKeyTestResult.Failue;
            }

            // 成功したらAPIKeyにセットしておく
            if (success == APIKeyTestResult.Success) mAPIKey = key;

            return success;
        }

        /// <summary>
        /// 登録へのリンクをクリックされた際に発生するイベントで、
        /// Webブラウザを起動し、登録画面を開きます。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // 既定のブラウザを起動する
            ProcessStartInfo psi = new ProcessStartInfo
            {
                FileName = e.Uri.ToString(),
                UseShellExecute = true
            };
            // UseShellExecute true hands the link URI to the shell, which opens it in the default
            // browser.
            Process.Start(psi);
        }
    }
}
