/*
 * Holds the state of one queued download for WPF binding. Each setter raises PropertyChanged for
 * itself and for every computed property read from it, so bound views refresh status text, colour,
 * button glyph, tooltip and progress text together. OnPropertyChanged also chains FileSize, Speed
 * and ETA changes into DetailedProgress. Setting SelectedFormat writes the value through to the
 * shared AppSettings.Current. RefreshLocalizedText re-raises the translated texts after the
 * language changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Linq;

namespace YTDDownloader
{
    public class DownloadItem : INotifyPropertyChanged
    {
        private DownloadStatus _status;
        private double _progress;
        private string _selectedFormat;
        private CancellationTokenSource _cancellationTokenSource;
        private string _outputPath;
        /// <summary>
        /// "Unknown" is the marker that HasValidFileSize and DetailedProgress treat the same as no
        /// size.
        /// </summary>
        private string _size = "Unknown"; // Default value
        private string _speed;
        private string _eta;
        private int _durationSeconds;
        /// <summary>
        /// Holds a loaded image object rather than a path string; it is exposed as ThumbnailPath.
        /// </summary>
        private BitmapImage _thumbnailPath;

        public string Id { get; set; }
        public string Title { get; set; }
        public string Url { get; set; }
        public string Duration { get; set; }
        public string ThumbnailUrl { get; set; }
        public string FileSize 
        { 
            get => _size;
            set
            {
                _size = value;
                OnPropertyChanged(nameof(FileSize));
                // FileSizeText and HasValidFileSize are computed from FileSize and have no
                // setters, so they are raised here; DetailedProgress follows through
                // OnPropertyChanged.
                OnPropertyChanged(nameof(FileSizeText));
                OnPropertyChanged(nameof(HasValidFileSize));
            }
        }
        public string Speed 
        { 
            get => _speed;
            set
            {
                _speed = value;
                OnPropertyChanged(nameof(Speed));
            }
        }
        public string ETA 
        { 
            get => _eta;
            set
            {
                _eta = value;
                OnPropertyChanged(nameof(ETA));
            }
        }
        public int DurationSeconds
        {
            get => _durationSeconds;
            set
            {
                _durationSeconds = value;
                OnPropertyChanged(nameof(DurationSeconds));
            }
        }
        public string OutputPath 
        { 
            get => _outputPath;
            set
            {
                _outputPath = value;
                OnPropertyChanged(nameof(OutputPath));
            }
        }
        public BitmapImage ThumbnailPath 
        { 
            get => _thumbnailPath;
            set
            {
                _thumbnailPath = value;
                OnPropertyChanged(nameof(ThumbnailPath));
            }
        }

        public DownloadStatus Status 
        { 
            get => _status; 
            set
            {
                _status = value;
                // Every property computed from Status is raised in this list; a new Status-based
                // property must be added here, or bound views keep showing its old value.
                OnPropertyChanged(nameof(Status));
                OnPropertyChanged(nameof(StatusText));
                OnPropertyChanged(nameof(StatusColor));
                OnPropertyChanged(nameof(ActionButtonText));
                OnPropertyChanged(nameof(ActionButtonToolTip));
                OnPropertyChanged(nameof(IsDownloading));
                OnPropertyChanged(nameof(IsCompleted));
                OnPropertyChanged(nameof(CanChangeFormat));
                OnPropertyChanged(nameof(ProgressText));
            }
        }

        public double Progress 
        { 
            get => _progress; 
            set
            {
                _progress = value;
                OnPropertyChanged(nameof(Progress));
                // ProgressText reads both Progress and Status, so both setters raise it.
                OnPropertyChanged(nameof(ProgressText));
            }
        }

        public string SelectedFormat
        {
            get => _selectedFormat;
            set
            {
                _selectedFormat = value;
                OnPropertyChanged(nameof(SelectedFormat));
                // Skipped when settings are not loaded, so the item still keeps its own format.
                if (AppSettings.Current != null)
                {
                    AppSettings.Current.SelectedFormat = value;
                }
            }
        }

        public ObservableCollection<string> AvailableFormats { get; set; }

        /// <summary>
        /// Plain accessor with no change notification.
        /// </summary>
        public CancellationTokenSource CancellationTokenSource
        {
            get => _cancellationTokenSource;
            set => _cancellationTokenSource = value;
        }

        /// <summary>
        /// The English key picked from Status is passed to LanguageCatalog with the current
        /// language code, which is null when settings are not loaded; an unlisted status gives an
        /// empty key.
        /// </summary>
        public string StatusText => LanguageCatalog.Translate(AppSettings.Current?.LanguageCode, Status switch
        {
            DownloadStatus.Ready => "Ready",
            DownloadStatus.Downloading => "Downloading...",
            DownloadStatus.Paused => "Paused",
            DownloadStatus.Completed => "Completed",
            DownloadStatus.Failed => "Failed",
            DownloadStatus.Canceled => "Canceled",
            DownloadStatus.Converting => "Converting...",
            _ => ""
        });

        public SolidColorBrush StatusColor
        {
            get
            {
                try
                {
                    // The resource key is built from the enum name, so Completed looks up
                    // StatusCompletedBrush; a missing resource gives gray. The catch handles
                    // lookup failures, including a null Application.Current, with fixed colours.
                    return Application.Current.TryFindResource($"Status{Status}Brush") as SolidColorBrush
                        ?? new SolidColorBrush(Colors.Gray);
                }
                catch
                {
                    return Status switch
                    {
                        DownloadStatus.Ready => new SolidColorBrush(Colors.Gray),
                        DownloadStatus.Downloading => new SolidColorBrush(Colors.Blue),
                        DownloadStatus.Paused => new SolidColorBrush(Colors.Orange),
                        DownloadStatus.Completed => new SolidColorBrush(Colors.Green),
                        DownloadStatus.Failed => new SolidColorBrush(Colors.Red),
                        DownloadStatus.Canceled => new SolidColorBrush(Colors.Gray),
                        DownloadStatus.Converting => new SolidColorBrush(Colors.Purple),
                        _ => new SolidColorBrush(Colors.Black)
                    };
                }
            }
        }

        /// <summary>
        /// Ready, Paused, Canceled and any unlisted status share one glyph, and Downloading and
        /// Converting share another; Completed alone uses a folder emoji.
        /// </summary>
        public string ActionButtonText => Status switch
        {
            DownloadStatus.Ready => "\uE768",
            DownloadStatus.Downloading => "\uE769",
            DownloadStatus.Paused => "\uE768",
            DownloadStatus.Completed => "📁",
            DownloadStatus.Failed => "\uE72C",
            DownloadStatus.Canceled => "\uE768",
            DownloadStatus.Converting => "\uE769",
            _ => "\uE768"
        };

        /// <summary>
        /// Converting shares the pause tooltip with Downloading; Ready, Canceled and any other
        /// status fall through to "Start download".
        /// </summary>
        public string ActionButtonToolTip => LanguageCatalog.Translate(
            AppSettings.Current?.LanguageCode,
            Status == DownloadStatus.Completed ? "Show in folder"
            : Status == DownloadStatus.Downloading || Status == DownloadStatus.Converting ? "Pause download"
            : Status == DownloadStatus.Paused ? "Resume download"
            : Status == DownloadStatus.Failed ? "Retry download"
            : "Start download");
        /// <summary>
        /// F0 rounds to whole percent, so 42.6 shows as "43%"; outside Downloading, Converting
        /// included, the text is empty.
        /// </summary>
        public string ProgressText => Status == DownloadStatus.Downloading ? $"{Progress:F0}%" : "";

        // Convenience properties for button states
        public bool IsDownloading => Status == DownloadStatus.Downloading;
        public bool IsCompleted => Status == DownloadStatus.Completed;
        /// <summary>
        /// Format can change only while no download is running, paused or completed.
        /// </summary>
        public bool CanChangeFormat => Status == DownloadStatus.Ready || Status == DownloadStatus.Failed || Status == DownloadStatus.Canceled;
        /// <summary>
        /// "Unknown" counts as no value, the same as null or empty.
        /// </summary>
        public bool HasValidDuration => !string.IsNullOrEmpty(Duration) && Duration != "Unknown";
        public bool HasValidFileSize => !string.IsNullOrEmpty(FileSize) && FileSize != "Unknown";

        public string FileSizeText => HasValidFileSize ? FileSize : "";

        // Detailed progress information
        public string DetailedProgress
        {
            get
            {
                // Parts are joined in a fixed order. For example, FileSize "10 MB", Speed empty
                // and ETA "00:05" give "Size: 10 MB | ETA: 00:05". The labels are not passed
                // through LanguageCatalog.
                var info = new List<string>();
                
                // Show file size if available
                if (!string.IsNullOrEmpty(FileSize) && FileSize != "Unknown")
                {
                    info.Add($"Size: {FileSize}");
                }

                // Show speed if available
                if (!string.IsNullOrEmpty(Speed))
                {
                    info.Add($"Speed: {Speed}");
                }

                // Show ETA if available
                if (!string.IsNullOrEmpty(ETA))
                {
                    info.Add($"ETA: {ETA}");
                }

                return info.Count > 0 ? string.Join(" | ", info) : "";
            }
        }

        // PropertyChanged event for notifications
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// StatusText and ActionButtonToolTip are the only properties here built through
        /// LanguageCatalog, so only they are raised after a language change.
        /// </summary>
        public void RefreshLocalizedText()
        {
            OnPropertyChanged(nameof(StatusText));
            OnPropertyChanged(nameof(ActionButtonToolTip));
        }

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            
            // Also notify DetailedProgress change when these properties change
            if (propertyName == nameof(FileSize) || propertyName == nameof(Speed) || propertyName == nameof(ETA))
            {
                // DetailedProgress has no setter, so it is raised from here; the nested call
                // passes its own name, matches none of the three, and stops.
                OnPropertyChanged(nameof(DetailedProgress));
            }
        }
    }
} 
