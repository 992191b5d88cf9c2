using System.IO;
using System.Linq;
using Jotunn.Entities;
using SmartChest.Catalog;

namespace SmartChest
{
    /// <summary>
    /// smartchest_dump : écrit dans dump.txt (à côté de catalog.json) chaque objet du jeu avec
    /// ses catégories, pour vérifier les règles automatiques et les attributions manuelles.
    /// </summary>
    public class DumpCommand : ConsoleCommand
    {
        public override string Name => "smartchest_dump";

        public override string Help => "Écrit la liste des objets et de leurs catégories dans dump.txt (dossier de catalog.json).";

        public override void Run(string[] args)
        {
            if (ObjectDB.instance == null)
            {
                global::Console.instance.Print("Aucune base d'objets chargée (menu principal) : rien n'est écrit.");
                return;
            }
            // The prefab's item data has no drop prefab, so a copy gets one and the catalog then
            // keys it by prefab name as it does for items in an inventory.
            var lines = ObjectDB.instance.m_items
                .Where(p => p != null && p.GetComponent<ItemDrop>() != null)
                .OrderBy(p => p.name, System.StringComparer.Ordinal)
                .Select(p =>
                {
                    ItemDrop.ItemData item = p.GetComponent<ItemDrop>().m_itemData.Clone();
                    item.m_dropPrefab = p;
                    return string.Join("\t", p.name, Localization.instance.Localize(item.m_shared.m_name),
                        item.m_shared.m_itemType, string.Join(",", CatalogManager.GetItemCategories(item)),
                        CatalogManager.IsOverridden(item) ? "manuel" : "auto");
                })
                .ToList();
            string path = Path.Combine(Path.GetDirectoryName(CatalogManager.FilePath), "dump.txt");
            File.WriteAllLines(path, lines);
            global::Console.instance.Print($"{lines.Count} objets écrits dans {path}");
        }
    }
}
