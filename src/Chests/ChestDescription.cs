using System.Collections.Generic;
using SmartChest.Catalog;

namespace SmartChest.Chests
{
    /// <summary>
    /// Description d'un coffre : noms colorés de ses catégories et mode Débordement.
    /// Avec extras, on ajoute la priorité de remplissage et l'état plein.
    /// </summary>
    public static class ChestDescription
    {
        public static string Describe(Container container, bool extras)
        {
            List<string> cats = ChestCategories.Get(container);
            string text = CatalogManager.ColoredNames(cats);

            if (ChestCategories.GetMode(container) == ChestMode.Overflow)
            {
                // Un coffre de débordement sans catégorie propre joue "le reste" :
                // on le dit sans étiqueter de nom propre (évite un faux "+Reste").
                string tag = Localization.instance.Localize(cats.Count == 0 ? "$smartchest_mode_overflow" : "$smartchest_label_rest");
                text += (text.Length > 0 ? " " : "") + "<color=#CCCCCC>" + tag + "</color>";
            }

            // Extras are added only to a non-empty description. A strict chest with no categories
            // stays blank even if it is full.
            if (!extras || text.Length == 0) return text;

            int prio = ChestCategories.GetPriority(container);
            // Priority 0 means normal and is not shown.
            if (prio > 0) text += " <color=#CCCCCC>(" + Localization.instance.Localize("$smartchest_priority") + " " + prio + ")</color>";
            if (ChestCategories.IsFull(container))
                text += " <color=#FF5050>" + Localization.instance.Localize("$smartchest_full").ToUpperInvariant() + "</color>";
            return text;
        }
    }
}
