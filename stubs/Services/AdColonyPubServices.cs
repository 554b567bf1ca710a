// Stand-in for the AdColony Pub Services SDK namespace: imported by SettingsManager and unused.
namespace AdColonyPubServices
{
    internal static class Placeholder { }
}
