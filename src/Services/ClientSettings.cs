/*
 * Holds the client options with their defaults; ConfigService fills it from the JSON prefs and the
 * INI file and writes it back, keeping volumes in 0–10.
 */
namespace QuaraVex.Launcher.Services
{
    public class ClientSettings
    {
        public bool AutoFitScreen { get; set; } = true;
        public int Width { get; set; } = 1280;
        public int Height { get; set; } = 720;
        public bool WindowedMode { get; set; } = true;
        public int SoundVolume { get; set; } = 5;
        public int MusicVolume { get; set; } = 5;
        public string Language { get; set; } = "Eng";
    }
}
