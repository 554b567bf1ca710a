// Stand-ins for SDK namespaces the scripts import and do not use: FullInspector, Gs, AdColonyPubServices,
// UnityEngine.Advertisements (Unity Ads), UnityEngine.Purchasing (Unity IAP). One placeholder type each.
namespace FullInspector { internal static class Placeholder { } }
namespace Gs { internal static class Placeholder { } }
namespace AdColonyPubServices { internal static class Placeholder { } }
namespace UnityEngine.Advertisements { internal static class Placeholder { } }
namespace UnityEngine.Purchasing { internal static class Placeholder { } }
