// Stand-ins for mods whose answers SmartChest reads:
// - Dynamic Storage Piles (com.maxsch.valheim.DynamicStoragePiles): the containers named in its
//   config are restricted piles.
// - AzuExtendedPlayerInventory (Azumatt.AzuExtendedPlayerInventory): the rows it added at the
//   bottom of the player's inventory, from its config.
// - MultiUserChest (com.maxsch.valheim.MultiUserChest) and Auga (randyknapp.mods.auga): the plugin
//   alone, to be detected.
using System.Linq;
using BepInEx;
using BepInEx.Configuration;

namespace DynamicStoragePiles
{
    [BepInPlugin("com.maxsch.valheim.DynamicStoragePiles", "Dynamic Storage Piles", "1.0.0")]
    public class DynamicStoragePilesPlugin : BaseUnityPlugin
    {
        internal static ConfigEntry<string> RestrictedContainers;

        private void Awake()
            => RestrictedContainers = Config.Bind("General", "RestrictedContainers", "$piece_woodpile,$piece_stonepile", "Pile names, comma-separated.");
    }

    public static class RestrictContainers
    {
        public static bool IsRestrictedContainer(string containerName, ItemDrop.ItemData item)
            => DynamicStoragePilesPlugin.RestrictedContainers.Value.Split(',').Contains(containerName);
    }
}

namespace AzuExtendedPlayerInventory
{
    [BepInPlugin("Azumatt.AzuExtendedPlayerInventory", "AzuExtendedPlayerInventory", "1.0.0")]
    public class AzuExtendedPlayerInventoryPlugin : BaseUnityPlugin
    {
        internal static ConfigEntry<int> AddedRows;
        private void Awake() => AddedRows = Config.Bind("General", "AddedRows", 1, "Rows added at the bottom of the inventory.");
    }

    public static class API
    {
        public static int GetAddedRows(int width) => AzuExtendedPlayerInventoryPlugin.AddedRows.Value;
    }
}

namespace MultiUserChest
{
    [BepInPlugin("com.maxsch.valheim.MultiUserChest", "MultiUserChest", "1.0.0")]
    public class MultiUserChestPlugin : BaseUnityPlugin { }
}

namespace Auga
{
    [BepInPlugin("randyknapp.mods.auga", "Auga", "1.0.0")]
    public class AugaPlugin : BaseUnityPlugin { }
}
