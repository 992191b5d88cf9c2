/*
 * Hooks two methods of the plugin identified by QuickStackStoreGuid, by reflection, only when that
 * plugin is loaded. TryInit looks up its types by name, patches QuickStackIntoThisContainer with
 * QuickStackPostfix and ShouldStoreItem with ShouldStorePostfix, and fetches the two config
 * methods used by IsFavorited. Each piece that cannot be found is logged and skipped, and Active
 * becomes true when at least one patch was applied. Both postfixes leave the other plugin's result
 * alone when Plugin.QuickStackIntegration is off or the chest has no categories.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Bootstrap;
using HarmonyLib;
using SmartChest.Catalog;
using SmartChest.Chests;
using UnityEngine;

namespace SmartChest.Compat
{
    /// <summary>
    /// Intégration DOUCE avec "Quick Stack and Store".
    /// Quick Stack et Tout stocker passent par leurs propres méthodes, pas par la méthode
    /// que SmartChest intercepte : le catalogue se faisait donc contourner.
    /// Ici on greffe SmartChest sur ces deux méthodes, sans aucune dépendance de compilation
    /// (réflexion + TryInit). Sans le mod, ce fichier ne fait rien.
    /// </summary>
    public static class QuickStackStoreCompat
    {
        private const string QuickStackStoreGuid = "goldenrevolver.quick_stack_store";

        /// <summary>
        /// Reflection handles resolved in TryInit. If they are null, IsFavorited always answers
        /// false.
        /// </summary>
        private static MethodInfo _getPlayerConfig;
        private static MethodInfo _isFavorited;
        /// <summary>
        /// Player config reused for the rest of the frame in which it was fetched, and tied to the
        /// player id it was fetched for.
        /// </summary>
        private static object _cachedConfig;
        private static long _cachedPlayerId;

        public static bool Active { get; private set; }
        public static void TryInit(Harmony harmony)
        {
            // Returns before any patching when the other plugin is absent, so Active stays false.
            if (!Chainloader.PluginInfos.ContainsKey(QuickStackStoreGuid)) return;
            try
            {
                Type moduleType = ModCompat.PluginType(QuickStackStoreGuid, "QuickStackStore.QuickStackModule");
                Type takeAllType = ModCompat.PluginType(QuickStackStoreGuid, "QuickStackStore.StoreTakeAllModule");
                Type userConfigType = ModCompat.PluginType(QuickStackStoreGuid, "QuickStackStore.UserConfig");

                MethodInfo quickStack = moduleType != null
                    ? AccessTools.Method(moduleType, "QuickStackIntoThisContainer") : null;
                MethodInfo shouldStore = takeAllType != null
                    ? AccessTools.Method(takeAllType, "ShouldStoreItem") : null;

                if (quickStack != null)
                    harmony.Patch(quickStack, postfix: new HarmonyMethod(typeof(QuickStackStoreCompat), nameof(QuickStackPostfix)));
                else
                    Plugin.Log.LogWarning("Quick Stack Store : méthode QuickStackIntoThisContainer introuvable, stockage rapide non intégré.");

                if (shouldStore != null)
                    harmony.Patch(shouldStore, postfix: new HarmonyMethod(typeof(QuickStackStoreCompat), nameof(ShouldStorePostfix)));
                else
                    Plugin.Log.LogWarning("Quick Stack Store : méthode ShouldStoreItem introuvable, Tout stocker non intégré.");

                if (userConfigType != null)
                {
                    // Parameter types are given to select the exact overload by signature.
                    _getPlayerConfig = AccessTools.Method(userConfigType, "GetPlayerConfig", new[] { typeof(long) });
                    _isFavorited = AccessTools.Method(userConfigType, "IsItemNameOrSlotFavorited", new[] { typeof(ItemDrop.ItemData) });
                }

                // True when either patch was applied, even if the config methods were not found.
                Active = quickStack != null || shouldStore != null;
                Plugin.Log.LogInfo($"Intégration Quick Stack Store : {(Active ? "active" : "inactive")}.");
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning($"Intégration Quick Stack Store désactivée : {e.Message}");
            }
        }
        public static bool IsFavorited(Player player, ItemDrop.ItemData item)
        {
            if (_getPlayerConfig == null || _isFavorited == null || player == null) return false;
            try
            {
                long pid = player.GetPlayerID();
                // Fetches the config at most once per frame per player, so many item checks in the
                // same frame make a single reflective call.
                if (_cachedFrame != Time.frameCount || _cachedPlayerId != pid)
                {
                    _cachedConfig = _getPlayerConfig.Invoke(null, new object[] { pid });
                    _cachedPlayerId = pid;
                    _cachedFrame = Time.frameCount;
                }
                // A null config or any reflection exception counts as "not favorited".
                return _cachedConfig != null && (bool)_isFavorited.Invoke(_cachedConfig, new object[] { item });
            }
            catch { return false; }
        }

        /// <summary>
        /// -1 can never equal Time.frameCount, so the first call always fetches the config.
        /// </summary>
        private static int _cachedFrame = -1;

        // ------------------------------------------------------------------
        // QUICK STACK (touche R) : déplace les items de l'inventaire du joueur dans le coffre,
        // et SEULEMENT s'ils correspondent à une catégorie déjà présente dans ce coffre.
        // ------------------------------------------------------------------
        // Sans [HarmonyArgument] : les paramètres se lient par NOM. ref int __result suit
        // tous les autres paramètres ; l'ordre est celui de QSS : trophies, nonTrophies, …
        private static void QuickStackPostfix(List<ItemDrop.ItemData> trophies, List<ItemDrop.ItemData> nonTrophies,
                                              Inventory playerInventory, Inventory container,
                                              bool callPlayerInvChanged, ref int __result)
        {
            if (!Plugin.QuickStackIntegration.Value) return;
            var chest = ContainerRegistry.FromInventory(container);
            if (chest == null) return;
            // Chests without categories keep the other plugin's behavior unchanged.
            HashSet<string> chestCats = new HashSet<string>(ChestCategories.Get(chest));
            if (chestCats.Count == 0) return;

            // Moves items from the two lists that match one of the chest's categories,
            // non-trophies first, and adds the number moved to the original method's count.
            int moved = MoveMatching(nonTrophies, chestCats, playerInventory, container) +
                        MoveMatching(trophies, chestCats, playerInventory, container);
            if (moved > 0)
            {
                __result = __result + moved;
                // Refreshes the player's inventory only when the caller asked for it and at least
                // one item moved.
                if (callPlayerInvChanged) playerInventory.Changed(false, false);
            }
        }

        private static int MoveMatching(List<ItemDrop.ItemData> items, HashSet<string> chestCats, Inventory from, Inventory to)
        {
            if (items == null) return 0;
            int moved = 0;
            // Iterates backwards so that RemoveAt does not shift the next item out of reach.
            for (int i = items.Count - 1; i >= 0; i--)
            {
                var item = items[i];
                // If AddItem fails, for example because the chest has no room, the item stays with
                // the player and remains in the list.
                if (CatalogManager.MatchesAny(item, chestCats) && to.AddItem(item))
                {
                    from.RemoveItem(item);
                    items.RemoveAt(i);
                    moved++;
                }
            }
            return moved;
        }

        private static void ShouldStorePostfix(ItemDrop.ItemData item, ref bool __result)
        {
            // Can only turn true into false: an item the other plugin already refused is never
            // stored.
            if (!__result || !Plugin.QuickStackIntegration.Value) return;
            Container current = InventoryGui.instance != null ? InventoryGui.instance.m_currentContainer : null;
            // Only Strict chests filter items. With no chest open, or in Overflow mode, the other
            // plugin's decision stands.
            if (current == null || ChestCategories.GetMode(current) != ChestMode.Strict) return;
            List<string> cats = ChestCategories.Get(current);
            if (cats.Count == 0) return;
            // For example, in a chest set to [a], an item whose known categories are only [b] is
            // refused.
            if (!CatalogManager.MatchesAny(item, cats)) __result = false;
        }
    }
}
