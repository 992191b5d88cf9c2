/*
 * BepInEx entry point for the mod. Awake binds the config entries into static fields that other
 * classes read, loads the category catalog and registers a console command. It then applies every
 * Harmony patch under one Harmony instance: the attribute patches in this assembly, the manual
 * hover hooks and the two compat hooks. Every frame, Update watches the store shortcut and stores
 * the local player's inventory into nearby chests, unless keyboard input belongs to a text field,
 * chat, console, menu or the large map. Changing a button placement setting destroys the existing
 * button bar so it is rebuilt with the new values. OnDestroy removes the patches again.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Jotunn.Managers;
using Jotunn.Utils;
using SmartChest.Catalog;
using SmartChest.Compat;
using SmartChest.Storing;
using SmartChest.UI;
using UnityEngine;

namespace SmartChest
{
    /// <summary>
    /// Jotunn is a hard requirement; the other mods are soft dependencies, so they are loaded first
    /// when installed but are not required. NetworkCompatibility makes every client need this mod
    /// with a matching version up to the minor number.
    /// </summary>
    [BepInPlugin(ModGuid, ModName, ModVersion)]
    [BepInDependency(Jotunn.Main.ModGuid, BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency(QuickStackStoreGuid, BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency(ModCompat.AzuAutoStore, BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency(ModCompat.AzuEPI, BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency(ModCompat.MultiUserChest, BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency(ModCompat.DynamicStoragePiles, BepInDependency.DependencyFlags.SoftDependency)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Also serves as the Harmony id, so UnpatchSelf in OnDestroy removes exactly the patches
        /// made here.
        /// </summary>
        public const string ModGuid = "brisaria.SmartChest";
        public const string ModName = "Smart Chest";
        public const string ModVersion = "1.0.0";
        public const string QuickStackStoreGuid = "goldenrevolver.quick_stack_store";

        /// <summary>
        /// Assigned in Awake and null before it runs.
        /// </summary>
        public static Plugin Instance { get; private set; }
        public static ManualLogSource Log { get; private set; }

        /// <summary>
        /// These entries are static so any class can read .Value without a plugin reference. They
        /// stay null until BindConfig runs in Awake, so reading one earlier would throw.
        /// </summary>
        public static ConfigEntry<float> StoreRadius;
        public static ConfigEntry<KeyboardShortcut> StoreKey;
        public static ConfigEntry<KeyboardShortcut> EditItemKey;
        public static ConfigEntry<bool> SkipHotbar;
        public static ConfigEntry<bool> ShowCategoriesInTooltip;
        public static ConfigEntry<bool> QuickStackIntegration;
        public static ConfigEntry<bool> AutoStoreIntegration;
        public static ConfigEntry<ButtonPlacement> ButtonsPlacement;
        public static ConfigEntry<float> ButtonsOffsetX;
        public static ConfigEntry<float> ButtonsOffsetY;
        public static ConfigEntry<float> ButtonsWidth;
        public static ConfigEntry<ButtonPlacement> InventoryButtonsPlacement;
        public static ConfigEntry<float> InventoryButtonsOffsetX;
        public static ConfigEntry<float> InventoryButtonsOffsetY;
        public static ConfigEntry<float> SearchRadius;
        public static ConfigEntry<float> SearchDuration;
        public static ConfigEntry<bool> FullChestAlert;

        private Harmony _harmony;

        private void Awake()
        {
            // Instance, Log and the config are set before the catalog load and the patches, so
            // that code running from those calls can already use them.
            Instance = this;
            Log = Logger;
            BindConfig();
            CatalogManager.Load();
            CommandManager.Instance.AddConsoleCommand(new DumpCommand());

            _harmony = new Harmony(ModGuid);
            // PatchAll applies every [HarmonyPatch] class in this assembly, such as the hover text
            // and InventoryGui patches. HoverTracker and the compat classes patch by hand with the
            // same instance, so UnpatchSelf also covers them.
            _harmony.PatchAll(typeof(Plugin).Assembly);
            HoverTracker.Init(_harmony);
            QuickStackStoreCompat.TryInit(_harmony);
            AzuAutoStoreCompat.TryInit(_harmony);

            Logger.LogInfo($"{ModName} {ModVersion} chargé.");
        }

        private void Start()
        {
            // This runs in Start rather than Awake, so it logs once the plugin's own loading has
            // finished.
            ModCompat.LogDetected();
        }

        private void Update()
        {
            // Nothing happens without a local player, for example in the main menu. IsDown is true
            // only on the frame the shortcut goes down, so holding the key stores once.
            if (Player.m_localPlayer == null || !StoreKey.Value.IsDown()) return;
            if (IsTypingSomewhere()) return;
            StoreService.StoreNearby(Player.m_localPlayer);
        }

        /// <summary>
        /// Returns true when the keyboard is in use elsewhere: one of the mod's own inputs
        /// (UiKit.IsTyping), focused chat, the console, a text prompt, the menu or the large map.
        /// This keeps the store key from firing while typing a letter.
        /// </summary>
        private static bool IsTypingSomewhere()
        {
            if (UiKit.IsTyping) return true;
            if (Chat.instance != null && Chat.instance.HasFocus()) return true;
            if (Console.IsVisible() || TextInput.IsVisible() || Menu.IsVisible()) return true;
            if (Minimap.instance != null && Minimap.instance.m_mode == Minimap.MapMode.Large) return true;
            return false;
        }

        private void BindConfig()
        {
            // AcceptableValueRange keeps the radius between 1 and 50 m; BepInEx clamps values that
            // fall outside.
            StoreRadius = Config.Bind("Rangement", "Rayon", 10f,
                new ConfigDescription("Distance maximale (m) des coffres utilisés pour le rangement.", new AcceptableValueRange<float>(1f, 50f)));
            StoreKey = Config.Bind("Touches", "RangerParCategorie", new KeyboardShortcut(KeyCode.L),
                "Range l'inventaire dans les coffres catégorisés à portée.");
            EditItemKey = Config.Bind("Touches", "EditerObjet", new KeyboardShortcut(KeyCode.K),
                "Sur un objet survolé dans l'inventaire : modifier ses catégories.");
            ShowCategoriesInTooltip = Config.Bind("Affichage", "CategoriesDansInfobulle", true,
                "Affiche les catégories d'un objet dans son infobulle.");
            ButtonsPlacement = Config.Bind("Interface", "PositionBoutons", ButtonPlacement.Dessous,
                "Où placer les boutons Catégories / Ranger ici autour du coffre ouvert : Dessus, Dessous, Gauche, Droite.");
            ButtonsOffsetX = Config.Bind("Interface", "DecalageX", 0f,
                "Décalage horizontal des boutons en pixels (positif = vers la droite).");
            ButtonsOffsetY = Config.Bind("Interface", "DecalageY", 0f,
                "Décalage vertical des boutons en pixels (positif = vers le haut).");
            ButtonsWidth = Config.Bind("Interface", "LargeurBoutons", 150f,
                new ConfigDescription("Largeur de chaque bouton en pixels.", new AcceptableValueRange<float>(80f, 300f)));
            // Destroying the bar is enough. ChestPanel.OnInventoryUpdate creates it again on the
            // next frame the chest view shows, reading the new values. Width applies to both bars,
            // so it resets the inventory bar too.
            ButtonsPlacement.SettingChanged += (_, _) => ChestPanel.ResetButtons();
            ButtonsOffsetX.SettingChanged += (_, _) => ChestPanel.ResetButtons();
            ButtonsOffsetY.SettingChanged += (_, _) => ChestPanel.ResetButtons();
            ButtonsWidth.SettingChanged += (_, _) => { ChestPanel.ResetButtons(); InventoryButtons.Reset(); };
            InventoryButtonsPlacement = Config.Bind("Interface", "PositionBoutonsInventaire", ButtonPlacement.Dessus,
                "Où placer les boutons Ranger par catégorie / Rechercher autour de l'inventaire du joueur : Dessus, Dessous, Gauche, Droite.");
            InventoryButtonsOffsetX = Config.Bind("Interface", "InventaireDecalageX", 0f,
                "Décalage horizontal des boutons de l'inventaire en pixels (positif = vers la droite).");
            InventoryButtonsOffsetY = Config.Bind("Interface", "InventaireDecalageY", 0f,
                "Décalage vertical des boutons de l'inventaire en pixels (positif = vers le haut).");
            InventoryButtonsPlacement.SettingChanged += (_, _) => InventoryButtons.Reset();
            InventoryButtonsOffsetX.SettingChanged += (_, _) => InventoryButtons.Reset();
            InventoryButtonsOffsetY.SettingChanged += (_, _) => InventoryButtons.Reset();
            SearchRadius = Config.Bind("Recherche", "Rayon", 30f,
                new ConfigDescription("Distance maximale (m) des coffres fouillés par la recherche.", new AcceptableValueRange<float>(5f, 100f)));
            SearchDuration = Config.Bind("Recherche", "Duree", 15f,
                new ConfigDescription("Durée (secondes) pendant laquelle les coffres trouvés brillent.", new AcceptableValueRange<float>(3f, 60f)));
            FullChestAlert = Config.Bind("Rangement", "AlerteCoffrePlein", true,
                "Prévient (en haut à gauche) quand un coffre catégorisé est plein et que des objets de sa catégorie n'ont pas pu être rangés.");
            QuickStackIntegration = Config.Bind("Compatibilite", "QuickStackStore", true,
                "Avec Quick Stack Store Sort Trash Restock : le stockage rapide envoie aussi les objets vers les coffres de leur catégorie, et Tout stocker respecte les coffres en mode strict.");
            AutoStoreIntegration = Config.Bind("Compatibilite", "AzuAutoStore", true,
                "Avec AzuAutoStore : les coffres catégorisés reçoivent les objets de leurs catégories, et en mode strict refusent les autres.");
            SkipHotbar = Config.Bind("Rangement", "IgnorerBarreRaccourcis", true,
                "Ne jamais ranger les objets de la barre de raccourcis (1 à 8).");
        }

        private void OnDestroy()
        {
            // The null check covers Awake having failed before the Harmony instance was created.
            _harmony?.UnpatchSelf();
        }
    }
}
