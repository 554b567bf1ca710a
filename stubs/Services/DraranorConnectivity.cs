// Stand-in for the network-state plugin: reports this machine's network state (System.Net.NetworkInformation);
// the ping test answers with whether an interface other than loopback is up, and pings no address.
using System;
using System.Linq;
using System.Net.NetworkInformation;

public static class DraranorConnectivity
{
    public static bool Reachable() { return NetworkInterface.GetIsNetworkAvailable(); }

    public static void PingTest(Action<bool> onResult)
    {
        bool up = NetworkInterface.GetAllNetworkInterfaces().Any(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
        onResult(up);
    }
}
