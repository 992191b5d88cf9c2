// Stand-in for the mod Quick Stack Store (goldenrevolver.quick_stack_store): quick stack (R) moves
// into the open chest the items it already holds; store all (T) moves every item ShouldStoreItem
// accepts. Favourites are prefab names from its config.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;

namespace QuickStackStore
{
    [BepInPlugin("goldenrevolver.quick_stack_store", "Quick Stack Store", "1.0.0")]
    public class QuickStackStorePlugin : BaseUnityPlugin
    {
        internal static ConfigEntry<string> Favorites;
        internal static ConfigEntry<bool> LastRowIsEquipment;
        private ConfigEntry<KeyboardShortcut> _quickStackKey;
        private ConfigEntry<KeyboardShortcut> _storeAllKey;

        private void Awake()
        {
            Favorites = Config.Bind("Favoriting", "FavoritedItems", "", "Prefab names, comma-separated.");
            LastRowIsEquipment = Config.Bind("Compatibility", "LastRowIsEquipment", false, "The last row holds equipment.");
            _quickStackKey = Config.Bind("Keys", "QuickStack", new KeyboardShortcut(KeyCode.R), "Quick stack into the open chest.");
            _storeAllKey = Config.Bind("Keys", "StoreAll", new KeyboardShortcut(KeyCode.T), "Store all into the open chest.");
        }

        private void Update()
        {
            Container chest = InventoryGui.instance != null ? InventoryGui.instance.m_currentContainer : null;
            if (chest == null) return;
            Inventory playerInv = Player.m_localPlayer.GetInventory();
            UserConfig config = UserConfig.GetPlayerConfig(Player.m_localPlayer.GetPlayerID());
            if (_quickStackKey.Value.IsDown())
            {
                var items = playerInv.m_inventory
                    .Where(i => !i.m_equipped && i.m_gridPos.y != 0 && !config.IsItemNameOrSlotFavorited(i)).ToList();
                var trophies = items.Where(i => i.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Trophy).ToList();
                var nonTrophies = items.Except(trophies).ToList();
                int moved = QuickStackModule.QuickStackIntoThisContainer(trophies, nonTrophies, playerInv, chest.GetInventory(), true);
                Logger.LogInfo($"Quick stacked {moved} item(s)");
            }
            if (_storeAllKey.Value.IsDown())
                foreach (ItemDrop.ItemData item in playerInv.m_inventory.ToList())
                    if (StoreTakeAllModule.ShouldStoreItem(item, config))
                        chest.GetInventory().MoveItemToThis(playerInv, item);
        }
    }

    public static class QuickStackModule
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int QuickStackIntoThisContainer(List<ItemDrop.ItemData> trophies, List<ItemDrop.ItemData> nonTrophies,
            Inventory playerInventory, Inventory container, bool callPlayerInvChanged)
        {
            int moved = 0;
            foreach (List<ItemDrop.ItemData> list in new[] { trophies, nonTrophies })
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    ItemDrop.ItemData item = list[i];
                    if (!container.m_inventory.Any(c => c.m_shared.m_name == item.m_shared.m_name) || !container.AddItem(item)) continue;
                    playerInventory.RemoveItem(item);
                    list.RemoveAt(i);
                    moved++;
                }
            if (moved > 0 && callPlayerInvChanged) playerInventory.Changed();
            return moved;
        }
    }

    public static class StoreTakeAllModule
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ShouldStoreItem(ItemDrop.ItemData item, UserConfig playerConfig)
            => !item.m_equipped && item.m_gridPos.y != 0 && !playerConfig.IsItemNameOrSlotFavorited(item);
    }

    public class UserConfig
    {
        public static UserConfig GetPlayerConfig(long playerID) => new UserConfig();

        /// <summary>
        /// Only the prefab name is checked here, against the shared config entry, and the player ID
        /// given to GetPlayerConfig is ignored, whereas the mod keeps favourites per player and
        /// also matches favourited slots.
        /// </summary>
        public bool IsItemNameOrSlotFavorited(ItemDrop.ItemData item)
            => item.m_dropPrefab != null && QuickStackStorePlugin.Favorites.Value.Split(',').Contains(item.m_dropPrefab.name);
    }

    public static class CompatibilitySupport
    {
        public static bool IsEquipOrQuickSlot(int inventoryHeight, int inventoryWidth, Vector2i itemPos)
            => QuickStackStorePlugin.LastRowIsEquipment.Value && itemPos.y == inventoryHeight - 1;
    }
}
