/*
 * Builds and shows MainWindow by hand after base startup; as the first window created, it becomes
 * Application.MainWindow.
 */
using System.Windows;

namespace AITranslate
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // ApplicationクラスのStartupUriプロパティを指定しないので、MainWindow作成
            MainWindow mw = new MainWindow();
            mw.Show();
        }
    }
}
