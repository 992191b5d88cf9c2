/*
 * Holds the item catalog in memory and keeps it in sync with catalog.json. Load reads the file, or
 * starts from empty data if the file is missing or unreadable. It then merges in the default
 * categories, builds the id and rank indexes, copies the saved manual assignments into a
 * prefab-keyed map, and rewrites the file. Lookups turn an item into its prefab name and use its
 * manual list if one exists. Otherwise they use the automatic list, computed once per prefab and
 * cached. Only ids present in the index are counted. Every change updates memory and calls Save
 * straight away, and Load must run before any other member because _data is null until then.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using UnityEngine;

namespace SmartChest.Catalog
{
    /// <summary>
    /// Catalogue d'objets / catégories.
    /// Deux couches : règles automatiques (DefaultRules, jamais écrites dans le fichier)
    /// et attributions manuelles écrites dans config/SmartChest/catalog.json.
    /// Une attribution manuelle remplace entièrement les catégories auto du prefab
    /// (elle peut dire "je ne veux pas de cette catégorie ici").
    /// </summary>
    public static class CatalogManager
    {
        /// <summary>
        /// Null until Load runs, so Categories, Save and the other members that read it depend on
        /// Load having been called.
        /// </summary>
        private static CatalogData _data;
        /// <summary>
        /// Id-to-category index built by RebuildIndex. When several categories share an id, the
        /// first one in the list wins.
        /// </summary>
        private static readonly Dictionary<string, Category> _byId = new Dictionary<string, Category>();
        /// <summary>
        /// Prefab name to manual category list. While running, this map is the source of truth, and
        /// _data.ItemOverrides is only regenerated from it inside Save.
        /// </summary>
        private static readonly Dictionary<string, List<string>> _overrides = new Dictionary<string, List<string>>();
        /// <summary>
        /// Results of DefaultRules.Compute keyed by prefab name. Nothing here clears it, so the
        /// first item seen for a prefab decides that prefab's automatic categories for the whole
        /// session.
        /// </summary>
        private static readonly Dictionary<string, List<string>> _defaultCache = new Dictionary<string, List<string>>();

        /// <summary>
        /// Paths.ConfigPath is the BepInEx config folder, so the file ends up in its SmartChest
        /// subfolder.
        /// </summary>
        public static string FilePath => Path.Combine(Paths.ConfigPath, "SmartChest", "catalog.json");

        public static IReadOnlyList<Category> Categories => _data.Categories;

        // ---------------- chargement / sauvegarde ----------------

        public static void Load()
        {
            CatalogData loaded = null;
            try
            {
                // A missing file leaves loaded null, which falls through to a fresh CatalogData
                // below without any error.
                if (File.Exists(FilePath))
                    loaded = JsonUtility.FromJson<CatalogData>(File.ReadAllText(FilePath));
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"catalog.json illisible, on repart des valeurs par défaut : {e.Message}");
                // Keeps a copy of the unreadable file before the Save call at the end of Load
                // overwrites it with defaults.
                TryBackupBrokenFile();
            }

            _data = loaded ?? new CatalogData();
            // Default categories are added before RebuildIndex so that their ids get indexed and
            // ranked after the saved ones.
            EnsureDefaultCategories();
            RebuildIndex();
            // Save regenerates ItemOverrides from _overrides, so it has to come after
            // LoadOverrides, or the saved assignments would be written back as an empty list.
            LoadOverrides();
            Save(); // réécrit un fichier propre + ajoute de nouvelles catégories par défaut éventuelles

            Plugin.Log.LogInfo($"Catalogue chargé : {_data.Categories.Count} catégories, {_data.ItemOverrides.Count} objets modifiés.");
        }

        public static void Save()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                // Sorting by prefab name keeps the file order stable between writes. Each list is
                // copied so the serialized data holds its own lists rather than the ones in
                // _overrides.
                _data.ItemOverrides = _overrides
                    .OrderBy(kv => kv.Key)
                    .Select(kv => new ItemOverride { Prefab = kv.Key, Categories = new List<string>(kv.Value) })
                    .ToList();
                File.WriteAllText(FilePath, JsonUtility.ToJson(_data, true));
            }
            catch (Exception e)
            {
                // A failed write is only logged, and the in-memory catalog is kept as it is.
                Plugin.Log.LogError($"Impossible d'écrire catalog.json : {e.Message}");
            }
        }

        // ---------------- lecture ----------------

        public static Category GetCategory(string id)
        {
            return id != null && _byId.TryGetValue(id, out Category c) ? c : null;
        }

        public static string GetPrefabName(ItemDrop.ItemData item)
        {
            // Uses the drop prefab name when there is one, then the shared m_name, then "". For
            // example "Wood (Clone)" is cut at "(Clone)" and trimmed to "Wood", so world and
            // trader copies share one key.
            string raw = item?.m_dropPrefab != null ? item.m_dropPrefab.name : item?.m_shared?.m_name ?? "";
            // Prefab rencontré dans le monde ou chez un marchand (clone instancié à l'exécution).
            int cloneIdx = raw.IndexOf("(Clone)", StringComparison.Ordinal);
            return cloneIdx >= 0 ? raw.Substring(0, cloneIdx).Trim() : raw;
        }

        /// <summary>Catégories réellement appliquées à cet objet (catégories connues seulement).</summary>
        public static List<string> GetItemCategories(ItemDrop.ItemData item)
        {
            // Drops ids the catalog doesn't know, such as a removed custom category still present
            // in the automatic rules, and keeps the original order.
            var result = new List<string>();
            foreach (string catId in RawCategories(item))
                if (_byId.ContainsKey(catId)) result.Add(catId);
            return result;
        }

        public static bool MatchesAny(ItemDrop.ItemData item, ICollection<string> categoryIds)
        {
            // A null item, or a null or empty set of ids, never matches.
            if (item == null || categoryIds == null || categoryIds.Count == 0) return false;
            foreach (string catId in RawCategories(item))
            {
                // An id must be both requested and present in the catalog, so a chest holding a
                // stale id can't match through it.
                if (categoryIds.Contains(catId) && _byId.ContainsKey(catId)) return true;
            }
            return false;
        }

        /// <summary>Rang de la première catégorie de l'objet dans le catalogue (plus petit = priorité).</summary>
        public static int SortRank(ItemDrop.ItemData item)
        {
            // Takes the lowest catalog position among the item's known categories. An item with no
            // known category keeps int.MaxValue and sorts after every ranked item.
            int best = int.MaxValue;
            foreach (string catId in RawCategories(item))
                if (_rank.TryGetValue(catId, out int r) && r < best) best = r;
            return best;
        }

        /// <summary>Catégories brutes du prefab : override manuel sinon règle auto (mise en cache).</summary>
        private static List<string> RawCategories(ItemDrop.ItemData item)
        {
            string prefab = GetPrefabName(item);
            // Returns the stored list itself rather than a copy. An override with an empty list
            // means "no categories", and the automatic rules are not consulted.
            if (_overrides.TryGetValue(prefab, out List<string> manual)) return manual;

            // Keyed by prefab name, so all items with the same name share one computed list.
            if (!_defaultCache.TryGetValue(prefab, out List<string> auto))
            {
                auto = DefaultRules.Compute(item);
                _defaultCache[prefab] = auto;
            }
            return auto;
        }

        /// <summary>"Gold, Pierres brutes" pour un coffre tri-catégorie.</summary>
        public static string ColoredNames(IEnumerable<string> categoryIds)
        {
            // Unknown ids are skipped, and Color goes straight into the rich-text tag, e.g.
            // "FF0000" gives <color=#FF0000>.
            return string.Join(", ", categoryIds
                .Select(GetCategory)
                .Where(c => c != null)
                .Select(c => $"<color=#{c.Color}>{c.DisplayName}</color>"));
        }

        public static List<Category> VisibleCategories()
            => _data.Categories.Where(c => !c.Hidden).ToList();

        /// <summary>True si cet objet a une attribution manuelle (override local).</summary>
        public static bool IsOverridden(ItemDrop.ItemData item)
            => _overrides.ContainsKey(GetPrefabName(item));

        // ---------------- modification utilisateur ----------------

        public static void SetItemCategories(ItemDrop.ItemData item, IEnumerable<string> categoryIds)
        {
            string prefab = GetPrefabName(item);
            // Unknown ids are filtered out and duplicates removed. An empty result is still stored
            // as an override, which hides every automatic category for that prefab.
            _overrides[prefab] = categoryIds.Where(_byId.ContainsKey).Distinct().ToList();
            Save();
        }

        public static void ResetItemCategories(ItemDrop.ItemData item)
        {
            string prefab = GetPrefabName(item);
            // Writes only when an override was actually removed, and the item then falls back to
            // the automatic rules.
            if (_overrides.Remove(prefab)) Save();
        }

        /// <summary>Ajoute une catégorie perso (ex : "Argent" pour les locations). Retourne la catégorie créée.</summary>
        public static Category AddCustomCategory(string name, string color)
        {
            // The name "Argent" gives perso_argent. If that id is already taken, the loop below
            // tries perso_argent_2, then perso_argent_3, and so on.
            string id = "perso_" + Slug(name);
            string unique = id;
            int i = 2;
            while (_byId.ContainsKey(unique)) unique = id + "_" + i++;

            var cat = new Category { Id = unique, Name = name, Color = color ?? "FFFFFF", IsDefault = false };
            _data.Categories.Add(cat);
            // The new category goes at the end of the list, so after the rebuild it takes the
            // lowest priority rank.
            RebuildIndex();
            Save();
            return cat;
        }

        public static void UpdateCategory(string id, string newName, string newColor)
        {
            var cat = GetCategory(id);
            if (cat == null) return;
            // Blank arguments leave the field unchanged. A name starting with "$" is shown through
            // localization by DisplayName.
            if (!string.IsNullOrWhiteSpace(newName)) cat.Name = newName;
            if (!string.IsNullOrWhiteSpace(newColor)) cat.Color = newColor;
            Save();
        }

        public static void SetHidden(string id, bool hidden)
        {
            var cat = GetCategory(id);
            // Returns early without writing the file when the state would not change.
            if (cat == null || cat.Hidden == hidden) return;
            cat.Hidden = hidden;
            Save();
        }

        public static void RemoveCategory(string id)
        {
            var cat = GetCategory(id);
            if (cat == null) return;
            if (cat.IsDefault)
            {
                cat.Hidden = true; // les catégories par défaut ne se suppriment pas, on les masque
            }
            else
            {
                // A custom category is removed from the list and from every manual override. Chest
                // settings that still hold its id are ignored later because ChestCategories.Get
                // filters out unknown ids.
                _data.Categories.Remove(cat);
                foreach (var list in _overrides.Values) list.Remove(id);
                RebuildIndex();
            }
            Save();
        }

        // ---------------- internes ----------------

        private static void EnsureDefaultCategories()
        {
            foreach (var def in DefaultRules.CreateDefaultCategories())
            {
                // Only adds missing ids, so saved default categories keep any user-edited name,
                // color or hidden state.
                if (!_data.Categories.Any(c => c.Id == def.Id))
                    _data.Categories.Add(def);
            }
        }

        /// <summary>
        /// Id to position among the indexed categories. This drives SortRank, and hidden categories
        /// still take a position.
        /// </summary>
        private static readonly Dictionary<string, int> _rank = new Dictionary<string, int>();

        private static void RebuildIndex()
        {
            _byId.Clear();
            _rank.Clear();
            // Entries with an empty or repeated id are skipped and do not use up a rank. For
            // example, ids [a, "", a, b] give a=0 and b=1.
            foreach (var cat in _data.Categories)
                if (!string.IsNullOrEmpty(cat.Id) && !_byId.ContainsKey(cat.Id))
                {
                    _byId[cat.Id] = cat;
                    _rank[cat.Id] = _rank.Count;
                }
        }

        private static void LoadOverrides()
        {
            _overrides.Clear();
            // Entries without a prefab are dropped, a null list is read as empty, and a later
            // entry for the same prefab replaces an earlier one.
            foreach (var o in _data.ItemOverrides)
                if (!string.IsNullOrEmpty(o.Prefab))
                    _overrides[o.Prefab] = o.Categories ?? new List<string>();
        }

        private static string Slug(string name)
        {
            // Lowercases, keeps letters and digits only, and caps the result at 24 characters. A
            // name with none of these, or a null name, becomes "cat".
            var chars = (name ?? "").ToLowerInvariant().Where(char.IsLetterOrDigit).Take(24).ToArray();
            return chars.Length == 0 ? "cat" : new string(chars);
        }

        private static void TryBackupBrokenFile()
        {
            // Overwrites any previous .broken copy, and a copy failure is ignored so that loading
            // carries on.
            try { File.Copy(FilePath, FilePath + ".broken", true); } catch { }
        }
    }
}
