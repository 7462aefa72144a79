/*
 * Checks the news feed and the server status against local endpoints. News comes from the local
 * patch server, an unreachable patch URL must yield a single fallback item, and the status follows
 * a TCP listener on the connect-server port.
 */
using QuaraVex.Launcher.Services;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace QuaraVex.Launcher.Tests
{
    public class NewsAndStatusTests
    {
        [Fact]
        public async Task News_KeepsEveryServedItemInOrder()
        {
            PatchServer.Use();
            var news = await new NewsService(new HttpClient()).FetchNewsAsync();

            // Every served item must come back in the served order, with tag, date and body read
            // from the feed.
            Assert.Equal(new[] { "Client 1.0.3 is out", "Golden invasion weekend", "Server maintenance" }, news.Select(n => n.Title));
            Assert.Equal(("EVENT", "2026-12-05", "Golden monsters roam every map from Friday to Sunday."), (news[1].Tag, news[1].Date, news[1].Body));
        }

        [Fact]
        public async Task News_FallsBackToTheWelcomeItemWhenThePatchServerIsDown()
        {
            // Nothing is expected to listen on loopback port 1, so the fetch fails and the
            // fallback path runs.
            Environment.SetEnvironmentVariable("QUARAVEX_PATCH_URL", "http://127.0.0.1:1");
            var news = await new NewsService(new HttpClient()).FetchNewsAsync();

            Assert.Equal("WELCOME", Assert.Single(news).Tag);
        }

        [Fact]
        public async Task ServerStatus_FollowsTheConnectServer()
        {
            Environment.SetEnvironmentVariable("QUARAVEX_SERVER_HOST", "127.0.0.1");
            var status = new ServerStatusService();
            // The status service uses the host from QUARAVEX_SERVER_HOST, so this listener decides
            // the result: online while it listens and offline once it stops.
            var connectServer = new TcpListener(IPAddress.Loopback, LauncherConfig.ConnectServerPort);
            connectServer.Start();
            Assert.True(await status.IsServerOnlineAsync());

            connectServer.Stop();
            Assert.False(await status.IsServerOnlineAsync());
        }
    }
}
