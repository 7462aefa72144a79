/*
 * Downloads the news list as JSON from the patch server into NewsItem records. If the request
 * fails, the JSON cannot be parsed, or the list comes back null or empty, it returns one locally
 * built welcome item instead. Callers therefore always get at least one entry.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace QuaraVex.Launcher.Services
{
    public class NewsItem
    {
        /// <summary>
        /// Missing JSON keys keep these defaults, so an item without a tag shows UPDATE.
        /// </summary>
        [JsonPropertyName("tag")]
        public string Tag { get; set; } = "UPDATE";

        [JsonPropertyName("date")]
        public string Date { get; set; } = string.Empty;

        [JsonPropertyName("title")]
        public string Title { get; set; } = string.Empty;

        [JsonPropertyName("body")]
        public string Body { get; set; } = string.Empty;
    }

    public class NewsService
    {
        private readonly HttpClient _http;

        public NewsService(HttpClient http) => _http = http;

        /// <summary>
        /// Never throws on network or parse errors: the empty catch sends every failure to the
        /// fallback list below.
        /// </summary>
        public async Task<List<NewsItem>> FetchNewsAsync()
        {
            try
            {
                string json = await _http.GetStringAsync(LauncherConfig.NewsUrl);
                var news = JsonSerializer.Deserialize<List<NewsItem>>(json);
                if (news != null && news.Count > 0) return news;
            }
            catch { }

            return new List<NewsItem>
            {
                new NewsItem
                {
                    Tag = "WELCOME",
                    Date = DateTime.UtcNow.ToString("yyyy-MM-dd"),
                    Title = "Welcome to QuaraVex Season 6 Episode 3",
                    Body = "Auto-patcher and server status monitoring are active. Adjust your resolution, audio, and language settings on the right before clicking PLAY."
                }
            };
        }
    }
}
