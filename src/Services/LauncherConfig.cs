/*
 * Holds the endpoint and launch constants. The patch base URL and the server host are read from
 * environment variables on every access, with built-in fallbacks. Every patch URL is derived from
 * the base URL.
 */
using System;

namespace QuaraVex.Launcher.Services
{
    public static class LauncherConfig
    {
        public static string PatchBaseUrl => Environment.GetEnvironmentVariable("QUARAVEX_PATCH_URL") ?? "https://patch.example";
        public static string ManifestUrl => $"{PatchBaseUrl}/manifest.json";
        public static string NewsUrl => $"{PatchBaseUrl}/news.json";
        public static string ClientFilesBaseUrl => $"{PatchBaseUrl}/client";

        public static string ServerHost => Environment.GetEnvironmentVariable("QUARAVEX_SERVER_HOST") ?? "203.0.113.42";
        public const int ConnectServerPort = 44405;

        public const string ClientExeName = "Main.exe";
        /// <summary>
        /// Client arguments use the same host and port as the status probe and the INI; for a host
        /// h they become "connect /uh /p44405".
        /// </summary>
        public static string ClientLaunchArgs => $"connect /u{ServerHost} /p{ConnectServerPort}";
    }
}
