/*
 * Reports the game server online when a TCP connection to the configured host and connect-server
 * port succeeds within two seconds; timeouts and connection errors both yield false.
 */
using System.Net.Sockets;
using System.Threading.Tasks;

namespace QuaraVex.Launcher.Services
{
    public class ServerStatusService
    {
        public async Task<bool> IsServerOnlineAsync()
        {
            try
            {
                using var client = new TcpClient();
                var connectTask = client.ConnectAsync(LauncherConfig.ServerHost, LauncherConfig.ConnectServerPort);
                var timeoutTask = Task.Delay(2000);
                var completed = await Task.WhenAny(connectTask, timeoutTask);
                // If the delay wins, the pending connect is abandoned and the client is disposed
                // on return.
                return completed == connectTask && client.Connected;
            }
            catch
            {
                return false;
            }
        }
    }
}
