// Stand-in for namespaces that the game's code names only in `using` lines and takes nothing from (a namespace
// exists for another assembly only through a type in it, hence one internal marker each).
namespace Mosframe { internal static class NamespaceMarker { } }
namespace GameSystem { internal static class NamespaceMarker { } }
namespace GALMELIA { internal static class NamespaceMarker { } }
namespace fg { internal static class NamespaceMarker { } }
namespace Game { internal static class NamespaceMarker { } }
namespace GUIRes.RankResList { internal static class NamespaceMarker { } }
namespace Com.Candy.NorreTec.Scripts.Data.Model { internal static class NamespaceMarker { } }
namespace cn.sharesdk.unity3d { internal static class NamespaceMarker { } }
namespace UnityEngine.UI { internal static class NamespaceMarker { } }
namespace UnityEngine.Events { internal static class NamespaceMarker { } }
