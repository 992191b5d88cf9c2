/*
 * Maps an item to at most one built-in category id, using its item type and, for materials, its
 * prefab name, and builds the ten built-in categories those ids name. Compute checks the item,
 * gets the prefab name from CatalogManager and wraps CategoryOf's answer in a list.
 * CreateDefaultCategories builds each Category through Default. The ids that CategoryOf returns
 * and the ids listed in CreateDefaultCategories must stay the same strings.
 */
using System.Collections.Generic;

namespace SmartChest.Catalog
{
    /// <summary>
    /// Catégories par défaut et règle automatique qui range chaque objet selon son type et son
    /// nom de prefab. Jamais écrite dans catalog.json : CatalogManager la recalcule.
    /// </summary>
    public static class DefaultRules
    {
        /// <summary>
        /// A new list on each call, in catalog order: that order is the sort rank.
        /// </summary>
        public static List<Category> CreateDefaultCategories()
        {
            // Every id here is a string that CategoryOf returns. Renaming one on only one side
            // makes Compute return an id that has no built-in category.
            return new List<Category>
            {
                Default("bois", "$smartchest_cat_wood", "A0522D"),
                Default("minerais", "$smartchest_cat_ores", "B87333"),
                Default("materiaux", "$smartchest_cat_materials", "A9A9A9"),
                Default("nourriture", "$smartchest_cat_food", "7CFC00"),
                Default("potions", "$smartchest_cat_potions", "DA70D6"),
                Default("armes", "$smartchest_cat_weapons", "FF4500"),
                Default("armures", "$smartchest_cat_armor", "4682B4"),
                Default("munitions", "$smartchest_cat_ammo", "FFD700"),
                Default("outils", "$smartchest_cat_tools", "00CED1"),
                Default("trophees", "$smartchest_cat_trophies", "F5DEB3"),
            };
        }

        /// <summary>Catégorie automatique d'un objet ; liste vide pour les types sans règle.</summary>
        public static List<string> Compute(ItemDrop.ItemData item)
        {
            var result = new List<string>();
            // A null item, or one without shared data, gets an empty list, just like a type with
            // no rule.
            if (item?.m_shared == null) return result;
            string id = CategoryOf(item.m_shared, CatalogManager.GetPrefabName(item));
            if (id != null) result.Add(id);
            return result;
        }

        /// <summary>
        /// Returns null for every type not listed below, such as Misc, Customization and None.
        /// </summary>
        private static string CategoryOf(ItemDrop.ItemData.SharedData shared, string prefab)
        {
            switch (shared.m_itemType)
            {
                case ItemDrop.ItemData.ItemType.Material:
                    // The checks run in order and are case-sensitive. "FineWood" gives bois,
                    // "CopperOre" gives minerais and "Resin" falls through to materiaux. A name
                    // holding "Wood" that also ends in "Ore" goes to bois.
                    if (prefab.Contains("Wood") || prefab.Contains("Log")) return "bois";
                    if (prefab.EndsWith("Ore") || prefab.EndsWith("Scrap")) return "minerais";
                    return "materiaux";
                case ItemDrop.ItemData.ItemType.Consumable:
                    // Any consumable whose m_food is 0 or below counts as a potion.
                    return shared.m_food > 0f ? "nourriture" : "potions";
                case ItemDrop.ItemData.ItemType.Fish:
                    return "nourriture";
                case ItemDrop.ItemData.ItemType.OneHandedWeapon:
                case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
                case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
                case ItemDrop.ItemData.ItemType.Bow:
                case ItemDrop.ItemData.ItemType.Attach_Atgeir:
                // Torches are filed with the weapons.
                case ItemDrop.ItemData.ItemType.Torch:
                    return "armes";
                case ItemDrop.ItemData.ItemType.Shield:
                case ItemDrop.ItemData.ItemType.Helmet:
                case ItemDrop.ItemData.ItemType.Chest:
                case ItemDrop.ItemData.ItemType.Legs:
                case ItemDrop.ItemData.ItemType.Hands:
                case ItemDrop.ItemData.ItemType.Shoulder:
                case ItemDrop.ItemData.ItemType.Utility:
                    return "armures";
                case ItemDrop.ItemData.ItemType.Ammo:
                case ItemDrop.ItemData.ItemType.AmmoNonEquipable:
                    return "munitions";
                case ItemDrop.ItemData.ItemType.Tool:
                    return "outils";
                case ItemDrop.ItemData.ItemType.Trophy:
                    return "trophees";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Every built-in category is flagged IsDefault, and its name is a localization token.
        /// </summary>
        private static Category Default(string id, string name, string color)
            => new Category { Id = id, Name = name, Color = color, IsDefault = true };
    }
}
