/*
 * Drives the launcher window. The constructor fills the controls from saved client settings and
 * starts a ten-second server status poll. Once the window opens, it loads the news and then
 * patches the client, and Play is enabled only after a successful sync. Clicking Play copies the
 * control values back into the one settings object loaded at startup, and Play saves it before
 * starting the client executable. Because that object is changed in place, every save also carries
 * earlier edits.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using QuaraVex.Launcher.Services;
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace QuaraVex.Launcher
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The constructor builds the same "width×height" text to preselect the saved size, and
        /// OnPlayClick splits on the same sign, so all three must use one separator.
        /// </summary>
        private static readonly string[] Resolutions = { "800×600", "1024×768", "1280×720", "1366×768", "1600×900", "1920×1080" };
        private static readonly TimeSpan ServerStatusInterval = TimeSpan.FromSeconds(10);

        private readonly HttpClient _http = new();
        private readonly ConfigService _config = new();
        private readonly ServerStatusService _serverStatus = new();
        private readonly ClientSettings _settings;

        public MainWindow()
        {
            InitializeComponent();

            _settings = _config.Load();
            AutoFitBox.IsChecked = _settings.AutoFitScreen;
            ResolutionBox.ItemsSource = Resolutions;
            ResolutionBox.SelectedItem = $"{_settings.Width}×{_settings.Height}";
            WindowedBox.IsChecked = _settings.WindowedMode;
            SoundSlider.Value = _settings.SoundVolume;
            MusicSlider.Value = _settings.MusicVolume;
            LanguageBox.ItemsSource = new[] { "Eng", "Por", "Spn" };
            LanguageBox.SelectedItem = _settings.Language;

            var statusTimer = new DispatcherTimer { Interval = ServerStatusInterval };
            // DispatcherTimer ticks run on the UI thread, so the handler can set ServerStatusText
            // directly after awaiting the check.
            statusTimer.Tick += async (_, _) => await RefreshServerStatusAsync();
            statusTimer.Start();

            Opened += async (_, _) =>
            {
                // The first check is not awaited, so news and patching start at once instead of
                // waiting for the first ten-second tick.
                _ = RefreshServerStatusAsync();
                NewsList.ItemsSource = await new NewsService(_http).FetchNewsAsync();
                // Patching starts only after the news list is filled.
                await PatchClientAsync();
            };
        }

        private async Task RefreshServerStatusAsync()
        {
            bool online = await _serverStatus.IsServerOnlineAsync();
            ServerStatusText.Text = online ? "Server: ONLINE" : "Server: OFFLINE";
        }

        private async Task PatchClientAsync()
        {
            try
            {
                var patcher = new PatchService(_http);
                var manifest = await patcher.FetchManifestAsync();
                var selfUpdate = new SelfUpdateService(_http);
                // When the launcher itself needs updating, it returns before the client is
                // synchronized, so Play stays disabled for this run.
                if (selfUpdate.IsUpdateRequired(manifest))
                {
                    StatusText.Text = $"Updating the launcher to v{manifest.LauncherVersion}...";
                    await selfUpdate.ApplySelfUpdateAsync(manifest);
                    return;
                }

                // PatchService reports status text and progress through these delegates, which
                // write straight into the controls.
                await patcher.SynchronizeClientAsync(manifest, status => StatusText.Text = status, progress => Progress.Value = progress);
                PlayButton.IsEnabled = true;
            }
            catch (Exception ex)
            {
                // Any failure in fetching the manifest, self-updating or syncing ends here and
                // leaves Play disabled.
                StatusText.Text = $"Update failed, the patch server could not be reached or a download failed: {ex.Message}";
            }
        }

        private void OnPlayClick(object? sender, RoutedEventArgs e)
        {
            _settings.AutoFitScreen = AutoFitBox.IsChecked == true;
            // Auto-fit takes the bounds of the screen showing the window. If no screen is found,
            // the selected resolution is used instead.
            var screen = _settings.AutoFitScreen ? Screens.ScreenFromWindow(this) : null;
            if (screen != null)
            {
                _settings.Width = screen.Bounds.Width;
                _settings.Height = screen.Bounds.Height;
            }
            else if (ResolutionBox.SelectedItem is string resolution)
            {
                // For example, "1366×768" splits into "1366" and "768", giving Width 1366 and
                // Height 768. With nothing selected, the loaded size is kept.
                var size = resolution.Split('×');
                _settings.Width = int.Parse(size[0]);
                _settings.Height = int.Parse(size[1]);
            }
            _settings.WindowedMode = WindowedBox.IsChecked == true;
            _settings.SoundVolume = (int)SoundSlider.Value;
            _settings.MusicVolume = (int)MusicSlider.Value;
            // A null selection keeps the language that was loaded from the config.
            _settings.Language = LanguageBox.SelectedItem as string ?? _settings.Language;

            try
            {
                // Exceptions from saving the config or from starting the process are shown in
                // StatusText instead of being thrown.
                Play(_config, _settings);
                StatusText.Text = "Game client started.";
            }
            catch (Exception ex)
            {
                StatusText.Text = $"Could not start {LauncherConfig.ClientExeName}: {ex.Message}";
            }
        }

        /// <summary>
        /// Static so tests can call it without a window. It saves the settings first so the client
        /// reads the updated config. It then starts the executable from the launcher's base
        /// directory, with that directory as the working directory and the fixed launch arguments.
        /// It returns null if Process.Start starts no process.
        /// </summary>
        public static Process? Play(ConfigService config, ClientSettings settings)
        {
            config.Save(settings);
            string clientDir = AppContext.BaseDirectory;
            return Process.Start(new ProcessStartInfo(Path.Combine(clientDir, LauncherConfig.ClientExeName), LauncherConfig.ClientLaunchArgs)
            {
                WorkingDirectory = clientDir,
                UseShellExecute = false
            });
        }
    }
}
