/*
 * Replaces the running launcher with a newer build named in the manifest. IsUpdateRequired
 * compares the manifest's launcher version with the executing assembly's version.
 * ApplySelfUpdateAsync downloads the new executable beside the current one and writes a temporary
 * batch script. The script waits, moves the new file over the old one, restarts it and deletes
 * itself; the method starts it and exits the process.
 */
using QuaraVex.Launcher.Models;
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;

namespace QuaraVex.Launcher.Services
{
    public class SelfUpdateService
    {
        private readonly HttpClient _http;

        public SelfUpdateService(HttpClient http) => _http = http;

        public bool IsUpdateRequired(PatchManifest manifest)
        {
            // No download URL means no update, whatever the version says.
            if (string.IsNullOrWhiteSpace(manifest.LauncherUrl)) return false;

            var current = Assembly.GetExecutingAssembly().GetName().Version ?? new Version(1, 0, 0);
            if (!Version.TryParse(manifest.LauncherVersion, out var remote)) return false;

            return remote > current;
        }

        public async Task ApplySelfUpdateAsync(PatchManifest manifest)
        {
            string currentExe = Environment.ProcessPath!;
            string newExe = currentExe + ".new";
            string updaterBat = Path.Combine(Path.GetTempPath(), "quaravex_selfupdate.bat");

            byte[] bytes = await _http.GetByteArrayAsync(manifest.LauncherUrl);
            await File.WriteAllBytesAsync(newExe, bytes);

            string script = $@"@echo off
timeout /t 2 /nobreak > nul
move /y ""{newExe}"" ""{currentExe}"" > nul
start """" ""{currentExe}""
del ""%~f0""";

            await File.WriteAllTextAsync(updaterBat, script);

            Process.Start(new ProcessStartInfo
            {
                FileName = "cmd.exe",
                Arguments = $"/c \"{updaterBat}\"",
                CreateNoWindow = true,
                UseShellExecute = false
            });

            // Exiting right after starting the script releases the running executable before the
            // script's move runs.
            Environment.Exit(0);
        }
    }
}
