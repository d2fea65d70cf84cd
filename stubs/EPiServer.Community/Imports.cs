// Stand-in for namespaces of the community module that the demo site imports without using any of
// their types: each holds one internal type, so that the imports resolve and nothing more is offered.
namespace EPiServer.Common.Framework { internal static class Imported { } }
namespace EPiServer.Common.Localizations { internal static class Imported { } }
namespace EPiServer.Common.Mail { internal static class Imported { } }
namespace EPiServer.Community.CustomProperties { internal static class Imported { } }
namespace EPiServer.Community.Entity { internal static class Imported { } }
namespace EPiServer.Community.FrameworkWrapper { internal static class Imported { } }
namespace EPiServer.Community.Profile { internal static class Imported { } }
