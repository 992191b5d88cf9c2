/*
 * Postfix on the chest hover text that adds the chest's category description on a new line when it
 * is not empty; a null result is left unchanged.
 */
using HarmonyLib;
using SmartChest.Chests;

namespace SmartChest.UI
{
    [HarmonyPatch(typeof(Container), nameof(Container.GetHoverText))]
    internal static class ChestHoverPatch
    {
        private static void Postfix(Container __instance, ref string __result)
        {
            if (__result == null) return;
            string description = ChestDescription.Describe(__instance, true);
            if (description.Length > 0)
                __result = __result + "\n" + description;
        }
    }
}
