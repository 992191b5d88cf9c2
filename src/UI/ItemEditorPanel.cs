/*
 * Lets the player set an inventory item's categories by hand. The hovered slot's GameObject is
 * kept through SetHovered and ClearHovered. When the edit key goes down, OnInventoryUpdate finds
 * the item under that slot and calls Open. Each toggle or reset writes to CatalogManager and then
 * calls Open again, so the panel shows the stored state. _panel and _item are shared state, and
 * Close clears both.
 */
using SmartChest.Catalog;
using UnityEngine;

namespace SmartChest.UI
{
    /// <summary>
    /// Touche K sur un objet survolé de l'inventaire : choisir à la main ses catégories, ou
    /// revenir aux catégories automatiques.
    /// </summary>
    public static class ItemEditorPanel
    {
        private const float PanelWidth = 590f;

        private static GameObject _hovered;
        private static GameObject _panel;
        private static ItemDrop.ItemData _item;

        public static bool IsOpen => _panel != null;

        public static void SetHovered(GameObject go) => _hovered = go;

        /// <summary>Only the slot being left is forgotten, not one entered since.</summary>
        public static void ClearHovered(GameObject go)
        {
            if (_hovered == go) _hovered = null;
        }

        internal static void OnInventoryUpdate(InventoryGui gui)
        {
            // Does nothing while the inventory screen is hidden, no slot is hovered, a mod input
            // field has focus, or the edit key did not go down.
            if (!InventoryGui.IsVisible() || _hovered == null || UiKit.IsTyping || !Plugin.EditItemKey.Value.IsDown()) return;
            // The container grid is searched only when the hovered slot is not in the player grid
            // or is empty there.
            ItemDrop.ItemData item = ItemAt(gui.m_playerGrid) ?? ItemAt(gui.m_containerGrid);
            if (item != null) Open(item);
        }

        private static ItemDrop.ItemData ItemAt(InventoryGrid grid)
        {
            Inventory inv = grid != null ? grid.GetInventory() : null;
            if (inv == null) return null;
            foreach (InventoryGrid.Element e in grid.m_elements)
                if (e.m_go == _hovered) return inv.GetItemAt(e.m_pos.x, e.m_pos.y);
            return null;
        }

        public static void Open(ItemDrop.ItemData item)
        {
            Panels.CloseAll();
            _item = item;
            float gridHeight = UiKit.CategoryGridHeight();
            // The panel is 70 above the grid, plus the grid, plus 70 for the buttons. For example,
            // 8 visible categories give 3 rows, so the grid is 90 and the panel is 230.
            _panel = UiKit.CreatePanel(PanelWidth, 70f + gridHeight + 70f);
            string title = Localization.instance.Localize(item.m_shared.m_name);
            if (CatalogManager.IsOverridden(item)) title += " " + Localization.instance.Localize("$smartchest_overridden");
            UiKit.AddText(_panel.transform, title, 20f, 15f, PanelWidth - 40f, 30f, 22,
                Jotunn.Managers.GUIManager.Instance.ValheimOrange);

            // Each change stores the whole new set, then the panel is rebuilt from the catalog.
            UiKit.AddCategoryGrid(_panel.transform, 60f, CatalogManager.GetItemCategories(item), (id, on) =>
            {
                // The set is read again from the catalog rather than from the grid. The id is
                // removed before it is added back, so it is never listed twice.
                var cats = CatalogManager.GetItemCategories(_item);
                cats.Remove(id);
                if (on) cats.Add(id);
                CatalogManager.SetItemCategories(_item, cats);
                Open(_item);
            });

            // The buttons sit 15 below the grid, inside the lower 70.
            float buttonY = 60f + gridHeight + 15f;
            UiKit.AddButton(_panel.transform, "$smartchest_reset", 25f, buttonY, 260f, 34f, () =>
            {
                CatalogManager.ResetItemCategories(_item);
                Open(_item);
            });
            UiKit.AddButton(_panel.transform, "$smartchest_close", 445f, buttonY, 120f, 34f, Close);
        }

        public static void Close()
        {
            if (_panel != null) Object.Destroy(_panel);
            _panel = null;
            _item = null;
        }
    }
}
