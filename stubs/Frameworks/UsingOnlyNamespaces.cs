// Namespaces of outside libraries that no registry serves and that the code names only in using
// directives (common shell, Infragistics, AvalonDock, logging, ...): one marker type each makes them exist.
namespace Aspen.Shared { internal static class NamespaceMarker { } }
namespace BelneLia.AOL { internal static class NamespaceMarker { } }
namespace BelneLia.Logging { internal static class NamespaceMarker { } }
namespace BelneLia.ScreenBuilder.Messaging { internal static class NamespaceMarker { } }
namespace BelneLia.Visualisation.CommonShell.Commands { internal static class NamespaceMarker { } }
namespace BelneLia.Visualisation.CommonShell.Infragistics.Ribbon { internal static class NamespaceMarker { } }
namespace BelneLia.Visualisation.CommonShell.Infrastructure { internal static class NamespaceMarker { } }
namespace BelneLia.Visualisation.CommonShell.Infrastructure.Wpf { internal static class NamespaceMarker { } }
namespace BelneLia.Visualisation.CommonShell.MenuItems { internal static class NamespaceMarker { } }
namespace BelneLia.Visualisation.CommonShell.Mvvm { internal static class NamespaceMarker { } }
namespace BelneLia.Visualisation.CommonShell.Wpf { internal static class NamespaceMarker { } }
namespace BelneLia.Visualisation.CommonShell.Wpf.Notifications { internal static class NamespaceMarker { } }
namespace BelneLia.Visualisation.CommonShell.Wpf.Regions { internal static class NamespaceMarker { } }
namespace Infragistics.Windows.Helpers { internal static class NamespaceMarker { } }
namespace Infragistics.Windows.Editors.Events { internal static class NamespaceMarker { } }
namespace Xceed.Wpf.AvalonDock { internal static class NamespaceMarker { } }
namespace Xceed.Wpf.AvalonDock.Layout { internal static class NamespaceMarker { } }
