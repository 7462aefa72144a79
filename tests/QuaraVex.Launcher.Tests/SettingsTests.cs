/*
 * Tests how ConfigService reads and writes the client's ini file, and how MainWindow.Play saves
 * and launches. xUnit creates a new instance for each test, so every test gets a fresh random
 * config folder through XDG_CONFIG_HOME and starts with no file.
 */
using QuaraVex.Launcher.Services;
using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace QuaraVex.Launcher.Tests
{
    public class SettingsTests
    {
        private readonly string _configPath;

        public SettingsTests()
        {
            string appData = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // Redirecting XDG_CONFIG_HOME moves the config location, and the tests expect the file
            // at the subpath built below.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
            Environment.SetEnvironmentVariable("QUARAVEX_SERVER_HOST", "127.0.0.1");
            _configPath = Path.Combine(appData, "MuMain", "QuaraVex", "config.ini");
            Directory.CreateDirectory(Path.GetDirectoryName(_configPath)!);
        }

        [Fact]
        public void Save_KeepsOtherKeysAndSections_AndAddsMissingSections()
        {
            File.WriteAllLines(_configPath, new[] { "Name=QuaraVex", "[LOGIN]", "RememberMe=1", "Language=Eng", "[Window]", "Width=800", "[Game]", "Gamma=3" });

            // Unknown keys and line order stay as they were, and known keys are replaced inside
            // their own sections. Keys missing from an existing section, such as Height and Mode,
            // are appended to it, and missing sections go at the end. SoundVolume 12 is stored as
            // 10, WindowedMode false becomes Mode=Fullscreen, and ServerIP comes from
            // QUARAVEX_SERVER_HOST.
            new ConfigService().Save(new ClientSettings { Width = 1920, Height = 1080, WindowedMode = false, SoundVolume = 12, MusicVolume = 2, Language = "Por" });

            Assert.Equal(new[]
            {
                "Name=QuaraVex", "[LOGIN]", "RememberMe=1", "Language=Por", "[Window]", "Width=1920", "Height=1080", "Mode=Fullscreen",
                "[Game]", "Gamma=3", "[Audio]", "SoundVolume=10", "MusicVolume=2", "[CONNECTION SETTINGS]", "ServerIP=127.0.0.1", "ServerPort=44405"
            }, File.ReadAllLines(_configPath));
        }

        [Fact]
        public void Load_SkipsCommentsAndClampsVolumes()
        {
            // Lines starting with ; or # are skipped and spaces around = are trimmed. Volumes are
            // clamped to 0..10, so -3 loads as 0 and 42 loads as 10, and Mode=Fullscreen loads as
            // WindowedMode false.
            File.WriteAllLines(_configPath, new[] { "; written by hand", "[Window]", "# Width=640", "Width = 1366", "Height=768", "Mode=Fullscreen", "[Audio]", "SoundVolume=-3", "MusicVolume=42", "[LOGIN]", "Language=Spn" });

            var settings = new ConfigService().Load();

            Assert.Equal((1366, 768, false, 0, 10, "Spn"), (settings.Width, settings.Height, settings.WindowedMode, settings.SoundVolume, settings.MusicVolume, settings.Language));
        }

        [Fact]
        public void FirstSave_WritesTheDefaultFileWithTheChangedValues_AndLoadsThemBack()
        {
            // With no file present, Save writes the full default layout and replaces only the
            // given values, so untouched settings keep defaults such as volume 5.
            new ConfigService().Save(new ClientSettings { AutoFitScreen = false, Width = 1024, Height = 768, Language = "Spn" });

            Assert.Equal(new[]
            {
                "Name=QuaraVex", "[LOGIN]", "RememberMe=0", "SavePassword=0", "Language=Spn", "EncryptedUsername=", "EncryptedPassword=",
                "[Window]", "Width=1024", "Height=768", "Mode=Windowed", "[Audio]", "SoundVolume=5", "MusicVolume=5",
                "[CONNECTION SETTINGS]", "ServerIP=127.0.0.1", "ServerPort=44405"
            }, File.ReadAllLines(_configPath));
            var loaded = new ConfigService().Load();
            Assert.Equal((false, 1024, "Spn"), (loaded.AutoFitScreen, loaded.Width, loaded.Language));
        }

        [Fact]
        public async Task Play_SavesTheSettingsAndStartsTheClientInItsFolderWithTheConnectArguments()
        {
            // The test expects the started client to write its working directory and arguments to
            // this log. The log is deleted first so that only this run's output is checked.
            string log = Path.Combine(AppContext.BaseDirectory, "Main.exe.log");
            File.Delete(log);

            using var client = MainWindow.Play(new ConfigService(), new ClientSettings { Language = "Por" })!;
            await client.WaitForExitAsync();

            // Expected log: the base directory without a trailing slash, then the connect
            // arguments, where /u carries the host from QUARAVEX_SERVER_HOST and /p carries port
            // 44405.
            Assert.Equal($"{AppContext.BaseDirectory.TrimEnd('/')} connect /u127.0.0.1 /p44405", File.ReadAllText(log).Trim());
            Assert.Contains("Language=Por", File.ReadAllLines(_configPath));
        }
    }
}
