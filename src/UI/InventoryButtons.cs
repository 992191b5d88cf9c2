using SmartChest.Storing;
using UnityEngine;
using UnityEngine.Events;

namespace SmartChest.UI
{
    /// <summary>
    /// Adds the Store by category / Search bar to the player's inventory, with or without a chest.
    /// </summary>
    public static class InventoryButtons
    {
        private static GameObject _bar;

        internal static void OnInventoryUpdate(InventoryGui gui)
        {
            bool show = InventoryGui.IsVisible();
            // Built lazily like the chest bar; Reset destroys it and the next visible frame
            // rebuilds it from the config.
            if (show && _bar == null)
            {
                _bar = UiKit.CreateButtonBar(gui.m_player, "SmartChestInventoryButtons",
                    Plugin.InventoryButtonsPlacement.Value,
                    new Vector2(Plugin.InventoryButtonsOffsetX.Value, Plugin.InventoryButtonsOffsetY.Value),
                    Plugin.ButtonsWidth.Value,
                    new[] { "$smartchest_store_nearby", "$smartchest_search" },
                    new UnityAction[] { () => StoreService.StoreNearby(Player.m_localPlayer), SearchPanel.Toggle });
            }
            if (_bar != null && _bar.activeSelf != show) _bar.SetActive(show);
        }

        public static void Reset()
        {
            if (_bar != null) Object.Destroy(_bar);
            _bar = null;
        }
    }
}
