// Stand-in for the TV service's own libraries (TVDatabaseEntities, TVLibrary, TVControl, TVService),
// which NativeMMS imports without using anything from them: each namespace only has to exist.

namespace TVDatabaseEntities { internal static class NamespaceStandIn { } }
namespace TVLibrary { internal static class NamespaceStandIn { } }
namespace TVLibrary.Interfaces { internal static class NamespaceStandIn { } }
namespace TVControl.Interfaces.Services { internal static class NamespaceStandIn { } }
namespace TVService { internal static class NamespaceStandIn { } }
