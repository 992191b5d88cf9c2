/*
 * Moves items from the player's inventory into configured chests. StoreNearby collects every
 * eligible chest within StoreRadius, StoreInto uses only the given container, and both hand their
 * targets to Run. Run walks a snapshot of the player's items, skips protected ones, and passes
 * each remaining item to StoreItem, which tries matching chests before overflow chests until the
 * item is gone. Remote chests are reserved on their first write and released at the end of Run. A
 * Report collects the moved count, the chests used and the full chests for the closing messages.
 */
using System.Collections.Generic;
using System.Linq;
using SmartChest.Catalog;
using SmartChest.Chests;
using SmartChest.Compat;
using UnityEngine;

namespace SmartChest.Storing
{
    public static class StoreService
    {
        /// <summary>
        /// Holds a per-run snapshot of one chest. Claimed records whether the first write already
        /// reserved the chest or took its ownership, so MoveInto does this once per chest and Run
        /// knows which chests to release.
        /// </summary>
        private class Target
        {
            public Container Container;
            public Inventory Inventory;
            public HashSet<string> Categories;
            public ChestMode Mode;
            public int Priority;
            public float Distance;
            public bool Remote;
            public bool Claimed;
        }

        /// <summary>
        /// UsedChests is a set, so its Count gives the number of distinct chests. FullChests is a
        /// list guarded by a Contains check, so each full chest is reported once.
        /// </summary>
        private class Report
        {
            public int Moved;
            public readonly HashSet<Container> UsedChests = new HashSet<Container>();
            public readonly List<Container> FullChests = new List<Container>();
        }

        public static void StoreNearby(Player player)
        {
            if (player == null) return;
            // The chest currently open in the inventory screen counts as local, so it skips the
            // remote access checks and reservation.
            var open = InventoryGui.instance != null ? InventoryGui.instance.m_currentContainer : null;
            var playerPos = player.transform.position;
            float radius = Plugin.StoreRadius.Value;

            var targets = new List<Target>();
            foreach (var c in ContainerRegistry.All())
            {
                float d = Vector3.Distance(playerPos, c.transform.position);
                // Distance is measured between transform positions, and a chest exactly at the
                // radius is kept.
                if (d > radius) continue;
                var t = MakeTarget(c, player, d, isOpenByMe: c == open);
                if (t != null) targets.Add(t);
            }
            Run(player, targets);
        }

        public static void StoreInto(Player player, Container container)
        {
            if (player == null || container == null) return;
            // The given container is treated as opened by this player at distance 0, so no remote
            // checks or reservation apply to it.
            var t = MakeTarget(container, player, 0f, isOpenByMe: true);
            if (t == null)
            {
                // A null target here covers every rejection in MakeTarget, not only a chest
                // without categories.
                player.Message(MessageHud.MessageType.Center, "$smartchest_msg_no_categories", 0, null);
                return;
            }
            Run(player, new List<Target> { t });
        }

        private static Target MakeTarget(Container c, Player player, float distance, bool isOpenByMe)
        {
            if (!ModCompat.IsEligibleChest(c)) return null;
            var inv = c.GetInventory();
            if (inv == null || inv == player.GetInventory()) return null;
            var cats = ChestCategories.Get(c);
            var mode = ChestCategories.GetMode(c);
            // A chest without categories is kept only in overflow mode. Its category set is then
            // empty, so it receives items only as overflow.
            if (cats.Count == 0 && mode != ChestMode.Overflow)
                return null;
            // A distance, on vérifie les droits d'accès et que personne
            // d'autre n'utilise le coffre.
            if (!isOpenByMe && !ModCompat.CanAffectRemotely(c, player))
                return null;
            // The categories are copied into a new set for this run.
            return new Target
            {
                Container = c,
                Inventory = inv,
                Categories = new HashSet<string>(cats),
                Mode = mode,
                Priority = ChestCategories.GetPriority(c),
                Distance = distance,
                Remote = !isOpenByMe
            };
        }

        private static void Run(Player player, List<Target> targets)
        {
            if (targets.Count == 0)
            {
                player.Message(MessageHud.MessageType.Center, "$smartchest_msg_no_chest", 0, null);
                return;
            }

            var playerInv = player.GetInventory();
            var report = new Report();
            // ToList takes a snapshot because moving items changes m_inventory during the loop.
            foreach (var item in playerInv.m_inventory.ToList())
            {
                if (!CanStore(player, playerInv, item)) continue;
                StoreItem(playerInv, item, targets, report);
            }
            // On libère la « réservation » sur les coffres distants utilisés.
            foreach (var t in targets)
                if (t.Remote && t.Claimed)
                    ModCompat.EndRemoteEdit(t.Container);

            ShowReport(player, report);
        }

        private static void StoreItem(Inventory playerInv, ItemDrop.ItemData item, List<Target> targets, Report report)
        {
            var matching = new List<Target>();
            var overflow = new List<Target>();
            foreach (var t in targets)
            {
                // A chest whose categories match the item goes into matching. A non-matching chest
                // in overflow mode goes into overflow. Any other chest is skipped for this item.
                if (CatalogManager.MatchesAny(item, t.Categories))
                    matching.Add(t);
                else if (t.Mode == ChestMode.Overflow)
                    overflow.Add(t);
            }

            // Priorité d'abord, puis les coffres contenant déjà l'objet, puis le plus proche.
            // Un coffre de priorité supérieure reçoit donc tout son possible avant un coffre
            // généraliste adjacent.
            foreach (var t in matching.OrderByDescending(t => t.Priority).ThenByDescending(t => Contains(t.Inventory, item)).ThenBy(t => t.Distance)
                                     .Concat(overflow.OrderByDescending(t => t.Priority).ThenBy(t => t.Distance)))
            {
                // Each chest takes what it can. For example, a stack of 50 might split as 30 into
                // the first chest and 20 into the next.
                int moved = MoveInto(playerInv, t, item);
                if (moved > 0)
                {
                    report.Moved += moved;
                    report.UsedChests.Add(t.Container);
                }
                // The loop stops as soon as the item has fully left the player's inventory.
                if (!playerInv.ContainsItem(item))
                    return;
            }
            // This is reached only when part of the item stays with the player. Only matching
            // chests are checked for fullness, never overflow chests.
            foreach (var t in matching)
            {
                if (!report.FullChests.Contains(t.Container) && ChestCategories.IsFull(t.Container))
                    report.FullChests.Add(t.Container);
            }
        }

        private static void ShowReport(Player player, Report report)
        {
            // The summary template receives the moved count as {0} and the number of distinct
            // chests as {1}.
            string summary = report.Moved == 0
                ? Localization.instance.Localize("$smartchest_msg_nothing")
                : string.Format(Localization.instance.Localize("$smartchest_stored_summary"), report.Moved, report.UsedChests.Count);
            player.Message(MessageHud.MessageType.Center, summary);

            // When FullChestAlert is off, no full-chest alerts are shown.
            if (!Plugin.FullChestAlert.Value)
                return;
            string tpl = Localization.instance.Localize("$smartchest_msg_full");
            foreach (var c in report.FullChests)
                player.Message(MessageHud.MessageType.TopLeft, string.Format(tpl, ChestDescription.Describe(c, false)));
        }

        private static bool CanStore(Player player, Inventory playerInv, ItemDrop.ItemData item)
        {
            // An item is skipped when it is equipped, when it sits in row 0 while SkipHotbar is
            // on, when it is favorited, or when it occupies a slot another mod reserves.
            if (item == null || item.m_equipped) return false;
            if (Plugin.SkipHotbar.Value && item.m_gridPos.y == 0) return false;
            if (QuickStackStoreCompat.IsFavorited(player, item)) return false;
            if (ModCompat.IsProtectedSlot(playerInv, item.m_gridPos)) return false;
            return true;
        }

        private static bool Contains(Inventory inv, ItemDrop.ItemData item)
        {
            // Items match by shared name only, so any stack of the same item counts, whatever its
            // quality.
            foreach (var other in inv.m_inventory)
                if (other.m_shared.m_name == item.m_shared.m_name)
                    return true;
            return false;
        }

        /// <summary>Déplace depuis l'inventaire du joueur, retourne la quantité déplacée.</summary>
        private static int MoveInto(Inventory from, Target t, ItemDrop.ItemData item)
        {
            // Première écriture : on réserve le coffre distant, ou on prend la propriété du ZDO.
            if (!t.Claimed)
            {
                // A remote chest is reserved. A local chest only needs ZDO ownership, which is
                // claimed when this client does not already hold it.
                if (t.Remote)
                    ModCompat.BeginRemoteEdit(t.Container);
                else if (!t.Container.m_nview.IsOwner())
                    t.Container.m_nview.ClaimOwnership();
                t.Claimed = true;
            }
            int before = item.m_stack;
            t.Inventory.MoveItemToThis(from, item);
            // If the item has left the inventory entirely, the whole original stack counts as
            // moved; otherwise the moved amount is the drop in stack size. For example, 20 before
            // and 5 left gives 15.
            int remaining = from.ContainsItem(item) ? item.m_stack : 0;
            return before - remaining;
        }
    }
}
