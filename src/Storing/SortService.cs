using System.Linq;
using SmartChest.Catalog;

namespace SmartChest.Storing
{
    public static class SortService
    {
        /// <summary>
        /// Range le coffre de la case 0,0, ligne par ligne : rang de catégorie, puis nom, puis
        /// plus grosse pile d'abord. Rien n'est fusionné ni sorti du coffre.
        /// </summary>
        public static void SortChest(Player player, Container container)
        {
            Inventory inv = container != null ? container.GetInventory() : null;
            if (player == null || inv == null) return;
            // The same ownership rule as StoreService.MoveInto, so the write lands on an owned ZDO.
            if (!container.m_nview.IsOwner()) container.m_nview.ClaimOwnership();

            var sorted = inv.m_inventory
                .OrderBy(CatalogManager.SortRank)
                .ThenBy(i => Localization.instance.Localize(i.m_shared.m_name))
                .ThenByDescending(i => i.m_stack)
                .ToList();
            int width = inv.GetWidth();
            for (int i = 0; i < sorted.Count; i++)
                sorted[i].m_gridPos = new Vector2i(i % width, i / width);
            inv.m_inventory.Clear();
            inv.m_inventory.AddRange(sorted);
            inv.Changed();
            player.Message(MessageHud.MessageType.Center, "$smartchest_msg_sorted");
        }
    }
}
