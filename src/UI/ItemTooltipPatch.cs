/*
 * Appends the item's categories, as coloured names, to every item tooltip, but only when
 * ShowCategoriesInTooltip is on and the item has at least one category.
 */
using HarmonyLib;
using SmartChest.Catalog;

namespace SmartChest.UI
{
    [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetTooltip))]
    internal static class ItemTooltipPatch
    {
        private static void Postfix(ItemDrop.ItemData __instance, ref string __result)
        {
            if (!Plugin.ShowCategoriesInTooltip.Value) return;
            var cats = CatalogManager.GetItemCategories(__instance);
            if (cats.Count == 0) return;
            __result += "\n" + Localization.instance.Localize("$smartchest_categories") + " : " + CatalogManager.ColoredNames(cats);
        }
    }
}
