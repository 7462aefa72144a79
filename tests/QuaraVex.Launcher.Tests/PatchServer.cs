/*
 * Serves the patch files for the tests over local HTTP and points the launcher's patch URL at it.
 * The assembly attribute turns off parallel tests because tests share process-wide environment
 * variables.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuaraVex.Launcher.Tests
{
    // Serves the stand-in patch server's files (stubs/patch, copied beside the tests) on 127.0.0.1 as they are.
    public static class PatchServer
    {
        public static readonly string Root = Path.Combine(AppContext.BaseDirectory, "patch");
        /// <summary>
        /// The static initializer runs Start once, when the class is first used, so every test
        /// shares one server.
        /// </summary>
        private static readonly string Url = Start();

        public static void Use() => Environment.SetEnvironmentVariable("QUARAVEX_PATCH_URL", Url);

        private static string Start()
        {
            // Binding port 0 makes the OS choose a free port. That port is read back and released
            // so HttpListener can claim it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}";
            probe.Stop();

            var listener = new HttpListener();
            listener.Prefixes.Add(url + "/");
            listener.Start();
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    var context = await listener.GetContextAsync();
                    // The request path, minus its leading slash, maps to a file under Root. A
                    // missing file gets 404, and each response is closed so the client sees it
                    // end.
                    string file = Path.Combine(Root, context.Request.Url!.AbsolutePath.TrimStart('/'));
                    if (File.Exists(file)) await context.Response.OutputStream.WriteAsync(await File.ReadAllBytesAsync(file));
                    else context.Response.StatusCode = 404;
                    context.Response.Close();
                }
            });
            return url;
        }
    }
}
