/*
 * Reads and writes a container's SmartChest settings stored in its network ZDO: the category ids
 * as one ';'-joined string, the mode as an int, and the fill priority as an int. Reads return
 * empty or default values when the container, its network view or its ZDO is missing or invalid.
 * Every write goes through GetWritableZdo, which claims ownership before returning, and reports
 * false when no ZDO is available. Category reads keep only ids that CatalogManager currently
 * knows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SmartChest.Catalog;
using UnityEngine;

namespace SmartChest.Chests
{
    /// <summary>
    /// Catégories assignées à un coffre, stockées dans le ZDO du conteneur
    /// via "SmartChest_Cats" (ids séparés par des ';').
    /// "SmartChest_Mode" vaut (ChestMode).Strict ou .Overflow (voir ChestMode).
    /// </summary>
    public static class ChestCategories
    {
        /// <summary>
        /// These key strings name the data already saved in chests, so changing one makes existing
        /// chests lose that setting.
        /// </summary>
        public const string KeyCategories = "SmartChest_Cats";
        public const string KeyMode = "SmartChest_Mode";
        public const string KeyPriority = "SmartChest_Prio";
        /// <summary>
        /// Upper bound applied both when reading and when writing the priority.
        /// </summary>
        public const int MaxPriority = 9;

        private static ZDO GetZdo(Container container)
        {
            if (container == null || container.m_nview == null || !container.m_nview.IsValid())
                return null;
            return container.m_nview.GetZDO();
        }

        public static List<string> Get(Container container)
        {
            ZDO zdo = GetZdo(container);
            if (zdo == null) return new List<string>();
            string raw = zdo.GetString(KeyCategories, "");
            if (string.IsNullOrEmpty(raw)) return new List<string>();
            // Drops empty segments, ids unknown to the catalog and repeats. For example "a;;x;a",
            // where x is unknown, gives [a].
            return raw.Split(';')
                .Where(id => id.Length > 0 && CatalogManager.GetCategory(id) != null)
                .Distinct()
                .ToList();
        }

        public static ChestMode GetMode(Container container)
        {
            ZDO zdo = GetZdo(container);
            // default(ChestMode) = 0 = Strict : les vieux coffres gardent leur comportement.
            return zdo != null ? (ChestMode)zdo.GetInt(KeyMode, (int)ChestMode.Strict) : ChestMode.Strict;
        }

        /// <summary>Priorité de remplissage 0..9, 0 = normal.</summary>
        public static int GetPriority(Container container)
        {
            ZDO zdo = GetZdo(container);
            // Stored values outside the range are clamped on read, e.g. 12 reads as 9 and -1 as 0.
            return zdo != null ? Mathf.Clamp(zdo.GetInt(KeyPriority, 0), 0, MaxPriority) : 0;
        }

        public static bool SetPriority(Container container, int priority)
        {
            ZDO zdo = GetWritableZdo(container);
            if (zdo == null) return false;
            zdo.Set(KeyPriority, Mathf.Clamp(priority, 0, MaxPriority));
            return true;
        }

        /// <summary>Le conteneur est déjà plein : tous ses emplacements sont occupés.</summary>
        public static bool IsFull(Container container)
        {
            var inv = container != null ? container.GetInventory() : null;
            // Counts occupied slots against width × height, so a chest counts as full when every
            // slot holds a stack, even if those stacks are not full.
            return inv != null && inv.m_inventory.Count >= inv.GetWidth() * inv.GetHeight();
        }

        public static bool Set(Container container, IEnumerable<string> categoryIds)
        {
            ZDO zdo = GetWritableZdo(container);
            if (zdo == null) return false;
            // Duplicates are removed, but ids are not checked here. Unknown ids are dropped the
            // next time Get reads the list.
            zdo.Set(KeyCategories, string.Join(";", categoryIds.Distinct()));
            return true;
        }

        public static bool SetMode(Container container, ChestMode mode)
        {
            ZDO zdo = GetWritableZdo(container);
            if (zdo == null) return false;
            zdo.Set(KeyMode, (int)mode);
            return true;
        }

        public static bool Toggle(Container container, string categoryId, bool enabled)
        {
            // Starts from the filtered list, so a toggle also rewrites the stored value without
            // ids the catalog no longer knows.
            var current = Get(container);
            if (enabled)
            {
                if (!current.Contains(categoryId)) current.Add(categoryId);
            }
            else
            {
                current.Remove(categoryId);
            }
            return Set(container, current);
        }

        private static ZDO GetWritableZdo(Container container)
        {
            ZDO zdo = GetZdo(container);
            if (zdo == null) return null;
            // Takes ownership of the network object before its data is changed, when this peer
            // does not already own it.
            if (!container.m_nview.IsOwner()) container.m_nview.ClaimOwnership();
            return zdo;
        }
    }
}
