// A namespace the product's `using` lines name although it uses no type of it.
namespace Solveria.Addon.Extentions
{
    internal static class NamespaceMarker
    {
    }
}
