// Stands in for Plugin.Connectivity: this machine's network interfaces, and a real TCP connect
// for the reachability probe.
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public interface IConnectivity
    {
        bool IsConnected { get; }
        Task<bool> IsRemoteReachable(string host, int port = 80, int msTimeout = 5000);
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new MachineConnectivity();

        // An interface that is up; Linux reports the loopback as "unknown", and it carries the
        // traffic to the services on this machine, so it counts unless it is down.
        internal static bool AnyInterfaceUp() => NetworkInterface.GetAllNetworkInterfaces().Any(n =>
            n.OperationalStatus == OperationalStatus.Up
            || n.NetworkInterfaceType == NetworkInterfaceType.Loopback && n.OperationalStatus != OperationalStatus.Down);
    }

    class MachineConnectivity : IConnectivity
    {
        public bool IsConnected => CrossConnectivity.AnyInterfaceUp();

        public async Task<bool> IsRemoteReachable(string host, int port = 80, int msTimeout = 5000)
        {
            using (var client = new TcpClient())
            {
                var connect = client.ConnectAsync(host, port);
                _ = connect.ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted);
                if (await Task.WhenAny(connect, Task.Delay(msTimeout)) != connect || connect.IsFaulted)
                    return false;
                return client.Connected;
            }
        }
    }
}
