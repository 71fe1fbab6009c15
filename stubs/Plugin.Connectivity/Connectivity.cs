/*
 * Stand-in for Xam.Plugin.Connectivity: tells whether the stand-in phone has a network.
 */
using StandIn;

namespace Plugin.Connectivity
{
    public class Connectivity
    {
        public bool IsConnected => Phone.Connected;
    }

    public static class CrossConnectivity
    {
        public static Connectivity Current { get; } = new Connectivity();
    }
}
