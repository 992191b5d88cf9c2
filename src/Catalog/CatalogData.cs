using System;
using System.Collections.Generic;

namespace SmartChest.Catalog
{
    /// <summary>Catégorie d'objets. Id est la clé stable (pas renommée par les joueurs).</summary>
    [Serializable]
    public class Category
    {
        public string Id;
        public string Name;   // Nom simple OU clé de localisation "$xxx" : traduit à l'affichage (DisplayName)
        /// <summary>
        /// Hex colour without '#'. ColoredNames inserts it into "&lt;color=#...&gt;".
        /// </summary>
        public string Color = "FFFFFF";
        public bool IsDefault;
        public bool Hidden;

        /// <summary>
        /// Names starting with "$" are localized once Localization exists. A null Name falls back
        /// to Id.
        /// </summary>
        public string DisplayName => Name != null && Name.StartsWith("$") && Localization.instance != null
            ? Localization.instance.Localize(Name) : Name ?? Id;
    }

    /// <summary>Attribution manuelle d'un objet à des catégories. Prioritaire sur la règle automatique.</summary>
    [Serializable]
    public class ItemOverride
    {
        public string Prefab;                 // nom du prefab, sans "(Clone)"
        /// <summary>
        /// An empty list is a valid override: the item then has no categories at all.
        /// </summary>
        public List<string> Categories = new List<string>();
    }

    [Serializable]
    public class CatalogData
    {
        public int Version = 1;
        public List<Category> Categories = new List<Category>();
        public List<ItemOverride> ItemOverrides = new List<ItemOverride>();
    }
}
