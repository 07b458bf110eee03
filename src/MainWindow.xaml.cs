/*
 * Runs the downloader's single window. The constructor restores its layout and last tab from
 * AppSettings.Current, binds the queue list to an observable collection of DownloadItem, and sends
 * the manager's log lines and status events to the UI. URL lookups, search results and button
 * clicks all turn VideoInfo values into queue items through AddToQueue, which can also record a
 * library entry and start the download at once. Each row's buttons then act on the item's Status.
 * Status text and labels go through Translate, and ApplyLanguage translates the whole tree again
 * when the language changes. Closing the window writes the layout back and saves the settings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace YTDDownloader
{
    /// <summary>
    /// The one window of the program. Its labels are English catalog keys and are translated in
    /// place, so ResolveEnglish turns a label that is already translated back into its key.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// All download, search and network calls go through this one manager, and its
        /// StatusChanged event is wired in the constructor.
        /// </summary>
        private readonly YouTubeDownloadManager _manager = new YouTubeDownloadManager();
        /// <summary>
        /// Source of QueueList; because it is observable, an item added here shows up in the list
        /// without a manual refresh.
        /// </summary>
        private readonly ObservableCollection<DownloadItem> _downloads = new ObservableCollection<DownloadItem>();

        public MainWindow()
        {
            InitializeComponent();
            var settings = AppSettings.Current;
            // Bindings resolve against the settings object itself, which is why Save_Click reads
            // ProxyUrl and the other values straight from AppSettings.Current.
            DataContext = settings;
            QueueList.ItemsSource = _downloads;

            // NaN in Left or Top leaves placement to the system.
            Left = settings.WindowLeft;
            Top = settings.WindowTop;
            Width = settings.WindowWidth;
            Height = settings.WindowHeight;
            WindowState = settings.WindowState;
            // Tag holds the tab's saved key; Window_Closing writes the same Tag back, and if no
            // tab matches, the default selection stays.
            foreach (TabItem tab in Tabs.Items)
            {
                if ((string)tab.Tag == settings.LastSelectedTab)
                {
                    tab.IsSelected = true;
                }
            }

            // ShowCookieFile already translates its fallback text; ApplyLanguage passing over the
            // same TextBlock again does no harm, because Translate first resolves it back to its
            // English key.
            ShowCookieFile();
            ApplyLanguage();
            LanguageBox.SelectionChanged += (sender, e) => ApplyLanguage();

            // The manager logs from background threads.
            YouTubeDownloadManager.LogAction = (message, level) =>
                Dispatcher.BeginInvoke(new Action(() => LogBox.AppendText($"{level} {message}{Environment.NewLine}")));
            // Messages go through SetStatus so they are translated; IsBusy alone decides whether
            // the progress bar is shown.
            _manager.StatusChanged += (sender, e) =>
            {
                SetStatus(e.Message);
                StatusProgress.Visibility = e.IsBusy ? Visibility.Visible : Visibility.Collapsed;
            };
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Any failure is shown in the status line instead of escaping the async void handler
            // onto the dispatcher.
            try
            {
                await _manager.InitializeAsync();
                SetStatus("App initialized successfully");
            }
            catch (Exception ex)
            {
                // A failed update sends no closing status.
                StatusProgress.Visibility = Visibility.Collapsed;
                SetStatus(ex.Message);
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var settings = AppSettings.Current;
            // While maximized or minimized, Left, Top, Width and Height describe that state, so
            // RestoreBounds supplies the normal rectangle that the next launch restores.
            var bounds = WindowState == WindowState.Normal ? new Rect(Left, Top, Width, Height) : RestoreBounds;
            settings.WindowLeft = bounds.Left;
            settings.WindowTop = bounds.Top;
            settings.WindowWidth = bounds.Width;
            settings.WindowHeight = bounds.Height;
            // A minimized state is saved as Normal, so the next launch does not start hidden in
            // the taskbar.
            settings.WindowState = WindowState == WindowState.Minimized ? WindowState.Normal : WindowState;
            settings.LastSelectedTab = (string)((TabItem)Tabs.SelectedItem).Tag;
            AppSettings.Save();
        }

        private async void GetVideo_Click(object sender, RoutedEventArgs e)
        {
            // An empty or whitespace URL is ignored without any status message.
            if (string.IsNullOrWhiteSpace(UrlBox.Text)) return;
            try
            {
                var info = await _manager.GetVideoInfoAsync(UrlBox.Text.Trim());
                // A playlist queues each of its Entries, while a single video is wrapped in a
                // one-item list so both cases share the loop; a three-entry playlist adds three
                // items.
                foreach (var video in info.IsPlaylist ? info.Entries : new List<VideoInfo> { info })
                {
                    AddToQueue(video);
                }
            }
            catch (Exception ex)
            {
                SetStatus(ex.Message);
            }
        }

        private async void Search_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(QueryBox.Text)) return;
            try
            {
                // The new results replace the previous list; a failed search leaves the old
                // results in place.
                SearchResults.ItemsSource = await _manager.SearchVideosAsync(QueryBox.Text.Trim(), 20);
            }
            catch (Exception ex)
            {
                SetStatus(ex.Message);
            }
        }

        private void AddToQueue_Click(object sender, RoutedEventArgs e)
        {
            // The clicked button's DataContext is the VideoInfo of its search-result row.
            AddToQueue((VideoInfo)((FrameworkElement)sender).DataContext);
        }

        /// <summary>
        /// The thumbnail is a web address or the "/Assets/default.png" fallback, which resolves
        /// against the application's resources.
        /// </summary>
        private void AddToQueue(VideoInfo video)
        {
            var settings = AppSettings.Current;
            // Every valid format is offered and the saved default is preselected. Uri(base, text)
            // keeps an absolute web address unchanged and roots "/Assets/default.png" at the pack
            // base.
            var item = new DownloadItem
            {
                Id = video.Id,
                Title = video.Title,
                Url = video.Url,
                Duration = video.Duration,
                ThumbnailUrl = video.Thumbnail,
                ThumbnailPath = new BitmapImage(new Uri(new Uri("pack://application:,,,/"), video.Thumbnail)),
                AvailableFormats = new ObservableCollection<string>(AppSettings.ValidFormats),
                SelectedFormat = settings.SelectedFormat
            };
            _downloads.Add(item);

            if (settings.AddDownloadsToLibrary)
            {
                // Entries are matched by Url, so queueing the same video twice reuses one entry
                // and each finished download updates it.
                var entry = settings.LibraryItems.FirstOrDefault(libraryItem => libraryItem.Url == item.Url);
                if (entry == null)
                {
                    // Type is the first word of the selected format; for example, "MP4 1080p"
                    // gives "MP4", and a format with no space is taken whole.
                    entry = new LibraryItem { Title = item.Title, Url = item.Url, Type = item.SelectedFormat.Split(' ')[0] };
                    settings.LibraryItems.Add(entry);
                    AppSettings.Save();
                }

                // A "[download] 100%" line sets Completed while OutputPath still points into the
                // temp folder; the download is done once the file has been moved to its final place.
                item.PropertyChanged += (sender, e) =>
                {
                    // The handler continues only when OutputPath changes on a Completed item and
                    // the path lies directly in AppPaths.DownloadsPath. With DownloadsPath D, a
                    // temp path T\clip.mp4 fails because it differs from D\clip.mp4, and passes
                    // once the file has been moved to D\clip.mp4.
                    if (e.PropertyName != nameof(DownloadItem.OutputPath) || item.Status != DownloadStatus.Completed
                        || item.OutputPath != Path.Combine(AppPaths.DownloadsPath, Path.GetFileName(item.OutputPath))) return;
                    entry.FilePath = item.OutputPath;
                    entry.DownloadCount++;
                    entry.LastDownloadedOn = DateTime.Now;
                    AppSettings.Save();
                };
            }

            if (settings.AutoStartDownloads)
            {
                // The task is discarded, so a failure inside StartDownloadAsync is not observed
                // here.
                _ = _manager.StartDownloadAsync(item);
            }
        }

        private void Action_Click(object sender, RoutedEventArgs e)
        {
            var item = (DownloadItem)((FrameworkElement)sender).DataContext;
            // One button serves every state: a running item pauses, a paused one resumes, a
            // completed one is shown in Explorer, and any other status starts the download again.
            switch (item.Status)
            {
                case DownloadStatus.Downloading:
                case DownloadStatus.Converting:
                    _manager.PauseDownload(item);
                    break;
                case DownloadStatus.Paused:
                    _manager.ResumeDownload(item);
                    break;
                case DownloadStatus.Completed:
                    // /select opens Explorer with the file highlighted, and the quotes keep a path
                    // with spaces as a single argument.
                    Process.Start("explorer.exe", $"/select,\"{item.OutputPath}\"");
                    break;
                default:
                    _ = _manager.StartDownloadAsync(item);
                    break;
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            _manager.CancelDownload((DownloadItem)((FrameworkElement)sender).DataContext);
        }

        private void Browse_Click(object sender, RoutedEventArgs e)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = OutputFolderBox.Text })
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    OutputFolderBox.Text = dialog.SelectedPath;
                }
            }
        }

        private async void TestProxy_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(UrlBox.Text)) return;
            // QuoteArgument wraps both the proxy and the URL so spaces cannot split them; the
            // item's metadata is only fetched as JSON, without downloading and without resolving
            // each playlist entry.
            var arguments = $"--proxy {YouTubeDownloadManager.QuoteArgument(AppSettings.Current.ProxyUrl)} --dump-json --flat-playlist "
                + YouTubeDownloadManager.QuoteArgument(UrlBox.Text.Trim());
            SetStatus(await _manager.TestProxyAsync(arguments) ? "Proxy test succeeded" : "Proxy test failed");
        }

        private void SelectCookies_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { Filter = "Cookie files (*.txt)|*.txt|All files (*.*)|*.*" };
            // ShowDialog returns bool?, and only true means a file was chosen; cancelling keeps
            // the current cookie path.
            if (dialog.ShowDialog(this) == true)
            {
                // The path is stored right away, but the manager only receives it when Save_Click
                // calls ConfigureNetworkSettings.
                AppSettings.Current.CookieFilePath = dialog.FileName;
                ShowCookieFile();
            }
        }

        private void ClearCookies_Click(object sender, RoutedEventArgs e)
        {
            // An empty string is the "no file" value that ShowCookieFile checks with
            // IsNullOrEmpty.
            AppSettings.Current.CookieFilePath = string.Empty;
            ShowCookieFile();
        }

        private void ShowCookieFile()
        {
            var path = AppSettings.Current.CookieFilePath;
            CookieFileText.Text = string.IsNullOrEmpty(path) ? Translate("No cookie file selected") : path;
        }

        private void AddAccount_Click(object sender, RoutedEventArgs e)
        {
            // Each click appends a new account without checking for duplicates, and Save_Click
            // passes only the first account on.
            AppSettings.Current.Accounts.Add(new AccountCredential
            {
                Website = WebsiteBox.Text,
                Username = UsernameBox.Text,
                Password = AccountPasswordBox.Password
            });
        }

        private void DeleteAccounts_Click(object sender, RoutedEventArgs e)
        {
            AppSettings.Current.Accounts.Clear();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            var settings = AppSettings.Current;
            // Settings are written first, so a failure in RefreshDownloadsPath only reaches the
            // status line and does not stop the save or the network settings below.
            AppSettings.Save();
            try
            {
                AppPaths.RefreshDownloadsPath();
            }
            catch (Exception ex)
            {
                SetStatus(ex.Message);
            }

            // With no stored account, the username and password are passed as null.
            var account = settings.Accounts.FirstOrDefault();
            _manager.ConfigureNetworkSettings(settings.ProxyUrl, settings.CookieFilePath, account?.Username, account?.Password);
        }

        private void SetStatus(string message)
        {
            StatusText.Text = Translate(message);
        }

        private void ApplyLanguage()
        {
            Localize(this);
            // Queue rows live in item templates outside the logical tree, so each item refreshes
            // its own localized text.
            foreach (var item in _downloads)
            {
                item.RefreshLocalizedText();
            }
        }

        /// <summary>
        /// Labels inside item templates are not in the window's logical tree, so they translate
        /// themselves each time they are shown.
        /// </summary>
        private void Localize_Loaded(object sender, RoutedEventArgs e)
        {
            Localize((DependencyObject)sender);
        }

        /// <summary>
        /// Translates the text labels of an element and its logical children. Bound text sits in
        /// item templates, outside the logical tree, so it is not reached.
        /// </summary>
        private static void Localize(DependencyObject element)
        {
            // TextBlock is checked first, then HeaderedContentControl before ContentControl,
            // because a headered control is also a ContentControl. Only string headers and content
            // are translated, but children are still visited.
            if (element is TextBlock text)
            {
                text.Text = Translate(text.Text);
            }
            else if (element is HeaderedContentControl headered && headered.Header is string header)
            {
                headered.Header = Translate(header);
            }
            else if (element is ContentControl control && control.Content is string content)
            {
                control.Content = Translate(content);
            }

            // OfType drops the plain strings and other non-DependencyObject children that
            // GetChildren can return.
            foreach (var child in LogicalTreeHelper.GetChildren(element).OfType<DependencyObject>())
            {
                Localize(child);
            }
        }

        private static string Translate(string text)
        {
            // ResolveEnglish runs first, so a label already in one language maps back to its key
            // and is then translated into the current LanguageCode.
            return LanguageCatalog.Translate(AppSettings.Current.LanguageCode, LanguageCatalog.ResolveEnglish(text));
        }
    }
}
