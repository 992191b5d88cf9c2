// Stand-in for the mod AzuAutoStore (Azumatt.AzuAutoStore): its key (Y) offers each of the
// player's items outside the hotbar to each chest within its range through TryStore.
using System.Linq;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;

namespace AzuAutoStore
{
    [BepInPlugin("Azumatt.AzuAutoStore", "AzuAutoStore", "1.0.0")]
    public class AzuAutoStorePlugin : BaseUnityPlugin
    {
        private ConfigEntry<KeyboardShortcut> _storeKey;
        private ConfigEntry<float> _range;

        private void Awake()
        {
            _storeKey = Config.Bind("General", "StoreShortcut", new KeyboardShortcut(KeyCode.Y), "Store into the chests in range.");
            _range = Config.Bind("General", "ChestRange", 10f, "Range (m) of the chests used.");
        }

        private void Update()
        {
            if (Player.m_localPlayer == null || !_storeKey.Value.IsDown()) return;
            Vector3 pos = Player.m_localPlayer.transform.position;
            Inventory inv = Player.m_localPlayer.GetInventory();
            var chests = FindObjectsOfType<Container>()
                .Where(c => Vector3.Distance(pos, c.transform.position) <= _range.Value)
                .OrderBy(c => Vector3.Distance(pos, c.transform.position));
            foreach (Container chest in chests)
                foreach (ItemDrop.ItemData item in inv.m_inventory.Where(i => i.m_gridPos.y != 0 && i.m_stack > 0).ToList())
                {
                    ItemDrop.ItemData offered = item;
                    Storage.TryStore(chest, ref offered);
                }
            inv.m_inventory.RemoveAll(i => i.m_stack <= 0);
            inv.Changed();
        }
    }

    public static class Storage
    {
        /// <summary>Puts the whole stack into the chest when it fits, and sets the stack to 0.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryStore(Container container, ref ItemDrop.ItemData item)
        {
            Inventory inv = container.GetInventory();
            if (!inv.CanAddItem(item)) return false;
            inv.AddItem(item.Clone());
            item.m_stack = 0;
            container.Save();
            return true;
        }
    }
}
