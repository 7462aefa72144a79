/*
 * Defines the JSON patch manifest read by the patch and self-update services. It holds the
 * launcher version and download URL, the client version, and a list of files. Each file has a
 * relative path, an expected SHA-256 hex digest and a size. JsonPropertyName fixes the lowercase
 * JSON keys, and the defaults apply when a key is absent.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace QuaraVex.Launcher.Models
{
    public class PatchManifest
    {
        [JsonPropertyName("launcherVersion")]
        public string LauncherVersion { get; set; } = "1.0.0";

        [JsonPropertyName("launcherUrl")]
        public string LauncherUrl { get; set; } = string.Empty;

        [JsonPropertyName("clientVersion")]
        public string ClientVersion { get; set; } = "1.0.0";

        [JsonPropertyName("files")]
        public List<PatchFileEntry> Files { get; set; } = new();
    }

    public class PatchFileEntry
    {
        /// <summary>
        /// Path is relative with forward slashes; PatchService maps '/' to the local separator to
        /// find the file and '\' to '/' to build the download URL.
        /// </summary>
        [JsonPropertyName("path")]
        public string Path { get; set; } = string.Empty;

        [JsonPropertyName("sha256")]
        public string Sha256 { get; set; } = string.Empty;

        [JsonPropertyName("size")]
        public long Size { get; set; }
    }
}
