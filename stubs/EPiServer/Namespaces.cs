// Stand-in for CMS namespaces that the site imports without using anything in them: each holds
// one internal marker type only, so that the import names a namespace that exists.
namespace EPiServer.Core.Html { internal static class NamespaceMarker { } }
namespace EPiServer.Core.Html.StringParsing { internal static class NamespaceMarker { } }
namespace EPiServer.Framework.Blobs { internal static class NamespaceMarker { } }
namespace EPiServer.Framework.Web { internal static class NamespaceMarker { } }
namespace EPiServer.ServiceLocation { internal static class NamespaceMarker { } }
namespace EPiServer.Shell.Web.UIDescriptors.DataStore { internal static class NamespaceMarker { } }
namespace EPiServer.Web.Mvc { internal static class NamespaceMarker { } }
namespace EPiServer.XForms.Util { internal static class NamespaceMarker { } }
