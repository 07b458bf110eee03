using System;
using System.Windows;

namespace YTDDownloader
{
    public partial class App : Application
    {
        /// <summary>
        /// AppPaths reads the download folder before the settings are loaded, so it is read again
        /// once Load has run.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            AppSettings.Load();
            try
            {
                AppPaths.RefreshDownloadsPath();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            new MainWindow().Show();
        }
    }
}
