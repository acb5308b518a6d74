// Stand-in for the outside IPP library that this repository does not hold. 008_Spooler and
// 004_IppServer import these namespaces without using a type from them; each holds one marker
// type so that the namespace exists in this assembly.
namespace Ipp.Core.Exceptions { internal static class NamespaceMarker { } }
namespace Ipp.Core.IppAttributes { internal static class NamespaceMarker { } }
namespace Ipp.Core.IppAttributes.Support { internal static class NamespaceMarker { } }
namespace Ipp.Core.Printer.Attributes { internal static class NamespaceMarker { } }
namespace Ipp.Core.Printers.Enums { internal static class NamespaceMarker { } }
