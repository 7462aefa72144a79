/*
 * Tests patching against the local patch server, and the rule that decides when the launcher must
 * update itself. The sync test sets up an unchanged file, a missing file and a changed file. It
 * expects exactly two downloads, full progress and a completion message, and then a second run
 * that downloads nothing.
 */
using QuaraVex.Launcher.Models;
using QuaraVex.Launcher.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace QuaraVex.Launcher.Tests
{
    public class StartUpTests
    {
        [Fact]
        public async Task Patching_FetchesMissingAndChangedFiles_ThenFindsTheClientUpToDate()
        {
            PatchServer.Use();
            var patcher = new PatchService(new HttpClient());
            var manifest = await patcher.FetchManifestAsync();
            // Local copies sit under the test output folder and served copies under Root/client,
            // both indexed by manifest entry, so the manifest must hold at least three entries.
            string Local(int i) => Path.Combine(AppContext.BaseDirectory, manifest.Files[i].Path);
            string Served(int i) => Path.Combine(PatchServer.Root, "client", manifest.Files[i].Path);
            Directory.CreateDirectory(Path.GetDirectoryName(Local(1))!);
            File.Copy(Served(0), Local(0), true);
            File.Delete(Local(1));
            // Entry 0 already matches, entry 1 is missing and entry 2 has different content, so
            // only entries 1 and 2 should be downloaded.
            File.WriteAllText(Local(2), "changed");

            var statuses = new List<string>();
            double progress = 0;
            await patcher.SynchronizeClientAsync(manifest, statuses.Add, p => progress = p);

            for (int i = 0; i < 3; i++) Assert.Equal(File.ReadAllBytes(Served(i)), File.ReadAllBytes(Local(i)));
            Assert.Equal(100.0, progress);
            Assert.Equal(2, statuses.Count(s => s.StartsWith("Downloading")));
            Assert.StartsWith("Update complete (v1.0.3)", statuses.Last());

            statuses.Clear();
            // A second pass over the same manifest must find every file current and report the
            // client as up to date.
            await patcher.SynchronizeClientAsync(manifest, statuses.Add, p => progress = p);
            Assert.DoesNotContain(statuses, s => s.StartsWith("Downloading"));
            Assert.StartsWith("Client is up to date", statuses.Last());
        }

        [Fact]
        public async Task Patching_FailsWhenAFileIsNotServed()
        {
            PatchServer.Use();
            // No served file exists for this entry, so the server answers 404, and the sync must
            // surface that as HttpRequestException.
            var manifest = new PatchManifest { Files = { new PatchFileEntry { Path = "Data/NotServed.bmd" } } };
            await Assert.ThrowsAsync<HttpRequestException>(() => new PatchService(new HttpClient()).SynchronizeClientAsync(manifest, _ => { }, _ => { }));
        }

        [Fact]
        public void SelfUpdate_IsRequiredOnlyForANewerLauncherWithAUrl()
        {
            var selfUpdate = new SelfUpdateService(new HttpClient());
            // An update requires both a newer version and a non-empty URL: 1.0.1 counts as newer,
            // 1.0.0 does not, and an empty URL blocks even 9.0.0.
            Assert.True(selfUpdate.IsUpdateRequired(new PatchManifest { LauncherVersion = "1.0.1", LauncherUrl = "http://127.0.0.1/launcher" }));
            Assert.False(selfUpdate.IsUpdateRequired(new PatchManifest { LauncherVersion = "1.0.0", LauncherUrl = "http://127.0.0.1/launcher" }));
            Assert.False(selfUpdate.IsUpdateRequired(new PatchManifest { LauncherVersion = "9.0.0", LauncherUrl = "" }));
        }
    }
}
