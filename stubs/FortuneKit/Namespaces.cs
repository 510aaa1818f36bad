// Stand-in for the maker's shared framework (FortuneKit), which is not available: only the members this code calls.
// The app imports these namespaces without using a type from them; each holds one internal marker so the imports resolve.
namespace FortuneKit.Application.Models { internal static class NamespaceMarker { } }
namespace FortuneKit.Application.Results { internal static class NamespaceMarker { } }
namespace FortuneKit.Presentation.Localization { internal static class NamespaceMarker { } }
namespace FortuneKit.Presentation.Navigation { internal static class NamespaceMarker { } }
