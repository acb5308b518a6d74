// Stand-in for the outside IPP library that this repository does not hold. Spooler and
// Ipp.Server import these namespaces without using a type from them; each holds one marker
// type so that the namespace exists in this assembly.
namespace Ipp.Core.Exceptions { internal static class NamespaceMarker { } }
namespace Ipp.Core.IppAttributes { internal static class NamespaceMarker { } }
namespace Ipp.Core.IppAttributes.Support { internal static class NamespaceMarker { } }
namespace Ipp.Core.Printer.Attributes { internal static class NamespaceMarker { } }
namespace Ipp.Core.Printers.Enums { internal static class NamespaceMarker { } }
