using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Bootstrap;
using HarmonyLib;
using SmartChest.Catalog;
using SmartChest.Chests;

namespace SmartChest.Compat
{
    /// <summary>
    /// Intégration souple d'AzuAutoStore : on enveloppe sa méthode de rangement
    /// pour y ajouter les catégories des coffres intelligents.
    /// </summary>
    public static class AzuAutoStoreCompat
    {
        /// <summary>
        /// Does nothing when AzuAutoStore isn't loaded. Any reflection or patching error is logged
        /// and leaves the integration off instead of stopping startup.
        /// </summary>
        public static void TryInit(Harmony harmony)
        {
            if (!ModCompat.Has(ModCompat.AzuAutoStore))
                return;
            try
            {
                var asm = Chainloader.PluginInfos[ModCompat.AzuAutoStore].Instance.GetType().Assembly;
                // Plusieurs surcharges possibles : on patche toutes celles qui
                // prennent (Container, ref ItemData) -> bool.
                var targets = new List<MethodInfo>();
                foreach (var type in AccessTools.GetTypesFromAssembly(asm))
                {
                    foreach (var m in type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly))
                    {
                        // Only TryStore overloads that return bool and take (Container, ref
                        // ItemData) as their first two parameters are patched. Extra parameters
                        // are allowed because the prefix reads just the first two, by position.
                        if (m.Name != "TryStore" || m.ReturnType != typeof(bool)) continue;
                        var ps = m.GetParameters();
                        if (ps.Length < 2) continue;
                        if (ps[0].ParameterType != typeof(Container)) continue;
                        if (ps[1].ParameterType != typeof(ItemDrop.ItemData).MakeByRefType()) continue;
                        targets.Add(m);
                    }
                }
                var prefix = new HarmonyMethod(typeof(AzuAutoStoreCompat), nameof(TryStorePrefix));
                foreach (var m in targets)
                    harmony.Patch(m, prefix: prefix);

                if (targets.Count > 0)
                    Plugin.Log.LogInfo($"Intégration AzuAutoStore : active ({targets.Count} méthode(s)).");
                else
                    Plugin.Log.LogWarning("AzuAutoStore : méthode TryStore introuvable, intégration inactive.");
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning($"Intégration AzuAutoStore désactivée : {e.Message}");
            }
        }

        /// <summary>
        /// Filtre les objets selon les catégories du coffre. Un objet accepté
        /// est rangé par copies unitaires (voir StoreCopy).
        /// </summary>
        private static bool TryStorePrefix(Container __0, ref ItemDrop.ItemData __1, ref bool __result)
        {
            // Returning true runs AzuAutoStore's own TryStore. Returning false skips it, and
            // __result becomes its answer. __0 and __1 bind by position, so the parameter names of
            // the patched method don't matter.
            if (!Plugin.AutoStoreIntegration.Value || __0 == null || __1 == null)
                return true;
            var cats = ChestCategories.Get(__0);
            if (cats.Count == 0)
                return true; // coffre non configuré : comportement d'Azu d'origine

            if (!CatalogManager.MatchesAny(__1, cats))
            {
                if (ChestCategories.GetMode(__0) == ChestMode.Overflow)
                    return true; // « Fourre-tout » : Azu gère l'objet sans catégorie

                __result = false; // coffre spécialisé : l'objet reste côté joueur
                return false;
            }

            __result = StoreCopy(__0, __1);
            return false;
        }

        /// <summary>Ajoute au coffre des copies unitaires de l'objet et décompte la pile d'origine.</summary>
        private static bool StoreCopy(Container chest, ItemDrop.ItemData item)
        {
            var inv = chest.GetInventory();
            if (inv == null || item.m_stack <= 0)
                return false;
            bool moved = false;
            // Moves one unit per pass and stops when the chest can't take another unit or AddItem
            // refuses; the rest stays in the original stack. Example: a stack of 10 with room for
            // 4 adds 4 copies and leaves the stack at 6.
            while (item.m_stack > 0 && inv.CanAddItem(item, 1))
            {
                var single = item.Clone();
                single.m_stack = 1;
                if (!inv.AddItem(single)) break;
                item.m_stack--;
                moved = true;
            }
            // The chest is saved only when at least one unit moved.
            if (moved) chest.Save();
            return moved;
        }
    }
}
