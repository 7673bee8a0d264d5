// Stand-in for the Mopups.Interfaces namespace, which EinstellungenPage imports without using a type from it.
namespace Mopups.Interfaces;

// A namespace exists for other assemblies only while it holds a type; this lets the using line resolve.
internal static class Namensraum { }
