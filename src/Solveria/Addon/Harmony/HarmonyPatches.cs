namespace Solveria.Addon.Harmony
{
    // Home of run-time patches of the host application (FamilyHandler imports this namespace).
    // The add-in applies no patch: the class holds none.
    internal static class HarmonyPatches
    {
    }
}
