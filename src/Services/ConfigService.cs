/*
 * Persists ClientSettings in two files under a per-user application-data folder. A JSON prefs file
 * is the only source read for AutoFitScreen, and an INI-style config file holds the window, audio,
 * language and connection keys. Load starts from defaults, copies AutoFitScreen from the JSON,
 * then scans the INI line by line while tracking the current section. Save writes the JSON, then
 * edits the INI in place through SetSectionKey so unrelated keys survive, seeding it from
 * CreateDefaultConfigLines when the file is absent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace QuaraVex.Launcher.Services
{
    public class ConfigService
    {
        private const string AppDataRootFolderName = "MuMain";
        private const string ClientProfileFolderName = "QuaraVex";
        /// <summary>
        /// Builds the profile folder path beneath the roaming application-data folder and creates
        /// it on every call, so both file paths can be written without further checks;
        /// CreateDirectory does nothing if the folder already exists.
        /// </summary>
        private string GetAppDataDir()
        {
            string muMainDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppDataRootFolderName);
            string dir = Path.Combine(muMainDir, ClientProfileFolderName);
            Directory.CreateDirectory(dir);
            return dir;
        }
        private string GetAppDataConfigPath() => Path.Combine(GetAppDataDir(), "config.ini");
        private string GetLauncherPrefsPath() => Path.Combine(GetAppDataDir(), "launcher_prefs.json");

        /// <summary>
        /// Any key that is missing or unparsable in either file leaves the ClientSettings default,
        /// so a first run with neither file returns all defaults.
        /// </summary>
        public ClientSettings Load()
        {
            var settings = new ClientSettings();
            
            string prefsPath = GetLauncherPrefsPath();
            if (File.Exists(prefsPath))
            {
                try
                {
                    var prefs = JsonSerializer.Deserialize<ClientSettings>(File.ReadAllText(prefsPath));
                    if (prefs != null)
                    {
                        // Only AutoFitScreen is copied from the JSON, even though Save serializes
                        // every property; the rest come from the INI.
                        settings.AutoFitScreen = prefs.AutoFitScreen;
                    }
                }
                catch { }
            }

            string path = GetAppDataConfigPath();
            // Without an INI file the result keeps every default apart from AutoFitScreen.
            if (!File.Exists(path)) return settings;

            // Keys before any [Section] header see an empty section name and match no branch, so
            // the leading Name= line of the default file is ignored.
            string currentSection = string.Empty;
            foreach (var line in File.ReadAllLines(path))
            {
                string trimmed = line.Trim();
                if (string.IsNullOrEmpty(trimmed) || trimmed.StartsWith(';') || trimmed.StartsWith('#')) continue;

                // A header such as "[ Window ]" yields "Window" because of the inner Trim; section
                // and key matching is case-insensitive throughout.
                if (trimmed.StartsWith('[') && trimmed.EndsWith(']'))
                {
                    currentSection = trimmed.Trim('[', ']').Trim();
                    continue;
                }

                if (trimmed.Contains('='))
                {
                    // Splits on the first '=' only, so a value may itself contain '='; for
                    // "Language = Eng" the key is "Language" and val is "Eng".
                    var splitIndex = trimmed.IndexOf('=');
                    string key = trimmed[..splitIndex].Trim();
                    string val = trimmed[(splitIndex + 1)..].Trim();

                    if (currentSection.Equals("Window", StringComparison.OrdinalIgnoreCase))
                    {
                        // A later duplicate key overwrites an earlier one. Mode is windowed only
                        // for the word Windowed in any case; any other value, including an empty
                        // one, means fullscreen.
                        if (key.Equals("Width", StringComparison.OrdinalIgnoreCase) && int.TryParse(val, out int w)) settings.Width = w;
                        else if (key.Equals("Height", StringComparison.OrdinalIgnoreCase) && int.TryParse(val, out int h)) settings.Height = h;
                        else if (key.Equals("Mode", StringComparison.OrdinalIgnoreCase)) settings.WindowedMode = val.Equals("Windowed", StringComparison.OrdinalIgnoreCase);
                    }
                    else if (currentSection.Equals("Audio", StringComparison.OrdinalIgnoreCase))
                    {
                        // Volumes are clamped, so SoundVolume=15 loads as 10 and -3 loads as 0;
                        // non-numeric values keep the default 5.
                        if (key.Equals("SoundVolume", StringComparison.OrdinalIgnoreCase) && int.TryParse(val, out int sv)) settings.SoundVolume = Math.Clamp(sv, 0, 10);
                        else if (key.Equals("MusicVolume", StringComparison.OrdinalIgnoreCase) && int.TryParse(val, out int mv)) settings.MusicVolume = Math.Clamp(mv, 0, 10);
                    }
                    else if (currentSection.Equals("LOGIN", StringComparison.OrdinalIgnoreCase))
                    {
                        // An empty or blank Language keeps the default.
                        if (key.Equals("Language", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(val)) settings.Language = val;
                    }
                }
            }
            return settings;
        }

        /// <summary>
        /// Every call rewrites ServerIP and ServerPort from LauncherConfig, whatever the file held
        /// before.
        /// </summary>
        public void Save(ClientSettings settings)
        {
            try
            {
                // A failure writing the JSON is swallowed so the INI is still updated; INI read or
                // write failures are not caught and reach the caller.
                File.WriteAllText(GetLauncherPrefsPath(), JsonSerializer.Serialize(settings));
            }
            catch { }

            string path = GetAppDataConfigPath();
            // An existing file is edited in place, so keys the launcher does not manage, such as
            // RememberMe, are preserved.
            List<string> lines = File.Exists(path)
                ? new List<string>(File.ReadAllLines(path))
                : CreateDefaultConfigLines();

            SetSectionKey(lines, "LOGIN", "Language", settings.Language);
            SetSectionKey(lines, "Window", "Width", settings.Width.ToString());
            SetSectionKey(lines, "Window", "Height", settings.Height.ToString());
            SetSectionKey(lines, "Window", "Mode", settings.WindowedMode ? "Windowed" : "Fullscreen");
            // Volumes are clamped again on the way out, so out-of-range values held in memory
            // never reach the file.
            SetSectionKey(lines, "Audio", "SoundVolume", Math.Clamp(settings.SoundVolume, 0, 10).ToString());
            SetSectionKey(lines, "Audio", "MusicVolume", Math.Clamp(settings.MusicVolume, 0, 10).ToString());
            SetSectionKey(lines, "CONNECTION SETTINGS", "ServerIP", LauncherConfig.ServerHost);
            SetSectionKey(lines, "CONNECTION SETTINGS", "ServerPort", LauncherConfig.ConnectServerPort.ToString());

            File.WriteAllLines(path, lines);
        }

        /// <summary>
        /// Seed content for a missing INI. The SetSectionKey calls in Save overwrite its values
        /// right away, except the LOGIN credential keys and the leading Name line, which sits
        /// before any section.
        /// </summary>
        private static List<string> CreateDefaultConfigLines() => new List<string>
        {
            "Name=QuaraVex",
            "[LOGIN]",
            "RememberMe=0",
            "SavePassword=0",
            "Language=Eng",
            "EncryptedUsername=",
            "EncryptedPassword=",
            "[Window]",
            "Width=1280",
            "Height=720",
            "Mode=Windowed",
            "[Audio]",
            "SoundVolume=5",
            "MusicVolume=5",
            "[CONNECTION SETTINGS]",
            $"ServerIP={LauncherConfig.ServerHost}",
            $"ServerPort={LauncherConfig.ConnectServerPort}"
        };

        /// <summary>
        /// Sets key=value in the first section named sectionName, replacing the first matching key
        /// line or inserting one just before the next header. If the section is last, the line goes
        /// at the end of the list. A missing section is appended along with the key. Example: for
        /// lines [A], x=1, [B], setting A.y=2 inserts y=2 at index 2, just before [B].
        /// </summary>
        private static void SetSectionKey(List<string> lines, string sectionName, string key, string value)
        {
            int sectionStart = -1, sectionEnd = lines.Count;
            for (int i = 0; i < lines.Count; i++)
            {
                string t = lines[i].Trim();
                if (t.StartsWith('[') && t.EndsWith(']'))
                {
                    string name = t.Trim('[', ']').Trim();
                    // Later sections with the same name are never searched; the first header after
                    // the match ends the range.
                    if (sectionStart == -1 && name.Equals(sectionName, StringComparison.OrdinalIgnoreCase)) sectionStart = i;
                    else if (sectionStart != -1) { sectionEnd = i; break; }
                }
            }

            if (sectionStart == -1)
            {
                lines.Add($"[{sectionName}]");
                lines.Add($"{key}={value}");
                return;
            }

            for (int i = sectionStart + 1; i < sectionEnd; i++)
            {
                // Only "key=" with no space before '=' matches, so for "Width = 800" a new line is
                // inserted at the section end; on Load that later line wins.
                if (lines[i].Trim().StartsWith($"{key}=", StringComparison.OrdinalIgnoreCase))
                {
                    // The replacement line drops any original spacing around the value.
                    lines[i] = $"{key}={value}";
                    return;
                }
            }
            lines.Insert(sectionEnd, $"{key}={value}");
        }
    }
}
