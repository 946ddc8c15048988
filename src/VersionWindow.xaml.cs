using System.Windows;

namespace AITranslate
{
    using Constants;

    /// <summary>
    /// VersionWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class VersionWindow : Window
    {
        /// <summary>
        /// Read-only properties, computed on each get; the title combines the app name and version
        /// constants.
        /// </summary>
        public class UiData
        {
            public string AppName { get { return $"{Constants.App.APP_NAME} : バージョン {Constants.App.APP_VERSION}"; } }

            public string Copyright { get { return Constants.App.APP_COPYRIGHT; } }

            public string BlockTitleLicense { get { return "著作権・ライセンス情報など"; } }

            public string BlockBodyLicense { get { return "―現在、著作権・ライセンス情報などについての表示事項はありません。―"; } }

            public string BlockTitleCaution { get { return "警告"; } }

            public string BlockBodyCaution { get { return "このプログラムは日本著作権法および国際条約により保護されています。\r\n" +
                                                          "このプログラムの全部又は一部を無断で複製したり、無断で複製物を頒布すると著作権の侵害となりますのでご注意ください。"; }}
        }

        // コンストラクタ
        public VersionWindow()
        {
            InitializeComponent();

            // Set after InitializeComponent, so the bindings declared in XAML resolve against this
            // UiData.
            DataContext = new UiData();
        }

        // ボタンが押された場合の処理

        /// <summary>
        /// 「完了」ボタンが押された場合の処理です
        /// </summary>
        /// <param name="sender">イベントの送信元</param>
        /// <param name="e">"押された"というイベント情報</param>
        private void Button_finish_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
