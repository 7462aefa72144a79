/*
 * Brings the client files beside the launcher in line with the patch manifest. FetchManifestAsync
 * downloads and parses the manifest. SynchronizeClientAsync hashes each listed file, collects the
 * missing or mismatched ones, and downloads them one by one from the client files URL, checking
 * each SHA-256 after writing. Progress runs from 0 to 100: checking fills 0–30 and downloading
 * fills 30–100.
 */
using QuaraVex.Launcher.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;

namespace QuaraVex.Launcher.Services
{
    public class PatchService
    {
        private readonly HttpClient _http;
        private readonly string _gameRoot;

        public PatchService(HttpClient http)
        {
            _http = http;
            // Manifest paths resolve against the launcher's own base directory, so the client
            // files sit alongside it.
            _gameRoot = AppContext.BaseDirectory;
        }

        public async Task<PatchManifest> FetchManifestAsync()
        {
            string json = await _http.GetStringAsync(LauncherConfig.ManifestUrl);
            // A JSON literal null yields null and becomes an InvalidOperationException; HTTP and
            // malformed-JSON errors propagate unchanged.
            return JsonSerializer.Deserialize<PatchManifest>(json) ?? throw new InvalidOperationException("Failed to parse patch manifest.");
        }

        public async Task SynchronizeClientAsync(PatchManifest manifest, Action<string> onStatus, Action<double> onProgress)
        {
            onStatus("Verifying local client files...");
            var filesToDownload = new List<PatchFileEntry>();
            for (int i = 0; i < manifest.Files.Count; i++)
            {
                var entry = manifest.Files[i];
                string localPath = Path.Combine(_gameRoot, entry.Path.Replace('/', Path.DirectorySeparatorChar));
                // Existence is checked first so hashing only runs on files that are present; a
                // hash mismatch means a full re-download.
                if (!File.Exists(localPath) || !VerifySha256(localPath, entry.Sha256))
                {
                    filesToDownload.Add(entry);
                }
                // With 4 entries this reports 7.5, 15, 22.5 and 30.
                onProgress((double)(i + 1) / Math.Max(1, manifest.Files.Count) * 30.0);
            }

            // Nothing to fetch, so progress jumps straight from 30 to 100.
            if (filesToDownload.Count == 0)
            {
                onProgress(100.0);
                onStatus($"Client is up to date (v{manifest.ClientVersion}).");
                return;
            }

            for (int i = 0; i < filesToDownload.Count; i++)
            {
                var entry = filesToDownload[i];
                onStatus($"Downloading ({i + 1}/{filesToDownload.Count}): {entry.Path}");

                string localPath = Path.Combine(_gameRoot, entry.Path.Replace('/', Path.DirectorySeparatorChar));
                // Creates any missing parent folders; the null-forgiving operator relies on
                // localPath always having a directory, because it is combined with the game root.
                Directory.CreateDirectory(Path.GetDirectoryName(localPath)!);

                string downloadUrl = $"{LauncherConfig.ClientFilesBaseUrl}/{entry.Path.Replace('\\', '/')}";
                // ResponseHeadersRead streams the body to disk instead of buffering it; a
                // non-success status throws and ends the sync, leaving files already downloaded in
                // place.
                using var response = await _http.GetAsync(downloadUrl, HttpCompletionOption.ResponseHeadersRead);
                response.EnsureSuccessStatusCode();

                using var stream = await response.Content.ReadAsStreamAsync();
                using var fileStream = File.Create(localPath);
                await stream.CopyToAsync(fileStream);
                // The file is closed before verification so VerifySha256 can reopen it for
                // reading.
                fileStream.Close();
                // A mismatch throws and leaves the written file on disk; the next run fails its
                // hash check and downloads it again.
                if (!VerifySha256(localPath, entry.Sha256))
                {
                    throw new InvalidDataException($"Downloaded file {entry.Path} does not match its SHA-256.");
                }

                // Downloads share the remaining 70 points; with 2 files progress goes to 65, then
                // 100.
                onProgress(30.0 + ((double)(i + 1) / filesToDownload.Count * 70.0));
            }

            onProgress(100.0);
            onStatus($"Update complete (v{manifest.ClientVersion}). Ready to play!");
        }

        private static bool VerifySha256(string filePath, string expectedHash)
        {
            using var sha256 = SHA256.Create();
            using var stream = File.OpenRead(filePath);
            var hashBytes = sha256.ComputeHash(stream);
            // BitConverter yields upper-case hex pairs joined by dashes; they are removed and
            // lower-cased, and the expected hash is lower-cased too, so manifest case does not
            // matter.
            string actual = BitConverter.ToString(hashBytes).Replace("-", "").ToLowerInvariant();
            return actual == expectedHash.ToLowerInvariant();
        }
    }
}
