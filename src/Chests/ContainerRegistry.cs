/*
 * Records every Container whose Awake runs, through a Harmony postfix, in a set and in an
 * inventory-to-container map. All removes destroyed entries from both and returns a copy of the
 * set. FromInventory finds the chest behind an inventory and drops the entry if that chest has
 * been destroyed.
 */
using System.Collections.Generic;
using HarmonyLib;

namespace SmartChest.Chests
{
    /// <summary>
    /// Registre de tous les conteneurs chargés, alimenté par Awake. Sert au tri multi-coffres.
    /// La table image Inventory → Container évite de scanner la scène à chaque tri.
    /// </summary>
    public static class ContainerRegistry
    {
        private static readonly HashSet<Container> _all = new HashSet<Container>();

        public static List<Container> All()
        {
            // Destroyed Unity objects compare equal to null, so this removes chests that have been
            // unloaded or destroyed.
            _all.RemoveWhere(c => c == null);
            var dead = new List<Inventory>();
            foreach (KeyValuePair<Inventory, Container> kv in _byInventory)
            {
                if (kv.Value == null) dead.Add(kv.Key);
            }
            foreach (Inventory inv in dead) _byInventory.Remove(inv);
            return new List<Container>(_all);
        }

        public static Container FromInventory(Inventory inv)
        {
            Container c;
            if (inv != null && _byInventory.TryGetValue(inv, out c))
            {
                if (c != null) return c;
                _byInventory.Remove(inv);
            }
            return null;
        }

        [HarmonyPatch(typeof(Container), "Awake")]
        private static class AwakePatch
        {
            private static void Postfix(Container __instance) { Add(__instance); }
        }

        /// <summary>
        /// The Unity bool check skips null or destroyed containers. The inventory map is only
        /// filled when the inventory already exists at Awake.
        /// </summary>
        internal static void Add(Container c) { if (c) { _all.Add(c); var inv = c.GetInventory(); if (inv != null) _byInventory[inv] = c; } }
        private static readonly Dictionary<Inventory, Container> _byInventory = new Dictionary<Inventory, Container>();
    }
}
