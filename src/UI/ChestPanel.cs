/*
 * Adds a button bar to the chest view of the inventory, shown only for eligible chests. Its
 * buttons toggle the category panel, store here and sort. The panel edits one chest's categories,
 * mode and priority, and can create a new category. The InventoryGui.Update postfix drives
 * everything each frame: it shows or hides the bar and closes the panel when the chest changes or
 * closes. The prefix stops the inventory's own update while a mod text field has focus, and hiding
 * the inventory closes all panels.
 */
using HarmonyLib;
using SmartChest.Chests;
using SmartChest.Compat;
using SmartChest.Catalog;
using SmartChest.Storing;
using UnityEngine;
using UnityEngine.UI;

namespace SmartChest.UI
{
    public static class ChestPanel
    {
        private const float PanelWidth = 590f;

        private static GameObject _buttons;
        private static GameObject _panel;
        private static Container _panelFor;
        private static InputField _nameInput;
        /// <summary>
        /// Eligibility is cached per container, so ModCompat.IsEligibleChest runs only when the
        /// shown container changes, not every frame.
        /// </summary>
        private static Container _checkedContainer;
        private static bool _checkedEligible;

        public static bool IsOpen => _panel != null;

        internal static void OnInventoryUpdate(InventoryGui gui)
        {
            Container container = gui.IsContainerOpen() ? gui.m_currentContainer : null;
            if (container != _checkedContainer)
            {
                _checkedContainer = container;
                _checkedEligible = container != null && ModCompat.IsEligibleChest(container);
            }
            bool show = container != null && _checkedEligible;
            // The bar is created once, when first needed, and then only toggled. After
            // ResetButtons it is rebuilt here with the current config.
            if (show && _buttons == null) CreateButtons(gui);
            if (_buttons != null && _buttons.activeSelf != show) _buttons.SetActive(show);
            // The panel belongs to one chest, so closing that chest or switching to another closes
            // it.
            if (_panel != null && (container == null || container != _panelFor))
                Close();
        }

        public static void ResetButtons()
        {
            if (_buttons != null) Object.Destroy(_buttons);
            _buttons = null;
        }

        private static void CreateButtons(InventoryGui gui)
        {
            // The callbacks read InventoryGui.instance.m_currentContainer at click time rather
            // than capturing a container.
            _buttons = UiKit.CreateButtonBar(gui.m_container, "SmartChestButtons",
                Plugin.ButtonsPlacement.Value,
                new Vector2(Plugin.ButtonsOffsetX.Value, Plugin.ButtonsOffsetY.Value),
                Plugin.ButtonsWidth.Value,
                new[] { "$smartchest_categories", "$smartchest_store_here", "$smartchest_sort" },
                new UnityEngine.Events.UnityAction[]
                {
                    () =>
                    {
                        if (IsOpen) Close();
                        else Open(InventoryGui.instance.m_currentContainer);
                    },
                    () => StoreService.StoreInto(Player.m_localPlayer, InventoryGui.instance.m_currentContainer),
                    () => SortService.SortChest(Player.m_localPlayer, InventoryGui.instance.m_currentContainer)
                });
        }

        public static void Open(Container container)
        {
            Panels.CloseAll();
            if (container == null) return;
            _panelFor = container;

            float gridHeight = UiKit.CategoryGridHeight();
            // The 200 px below the grid hold three rows of 34 px buttons spaced 48 px apart, plus
            // margins.
            float panelHeight = 70f + gridHeight + 200f;
            _panel = UiKit.CreatePanel(PanelWidth, panelHeight);
            UiKit.AddText(_panel.transform,
                Localization.instance.Localize("$smartchest_categories") + " : " + Localization.instance.Localize(container.m_name),
                20f, 15f, PanelWidth - 40f, 30f, 22,
                Jotunn.Managers.GUIManager.Instance.ValheimOrange);

            UiKit.AddCategoryGrid(_panel.transform, 60f, ChestCategories.Get(container),
                (id, on) => ChestCategories.Toggle(_panelFor, id, on));

            float buttonY = 60f + gridHeight + 15f;
            // The variable is declared before the call so the click lambda can capture it and use
            // the button once AddButton has returned.
            GameObject modeBtn = null;
            modeBtn = UiKit.AddButton(_panel.transform, ModeLabel(ChestCategories.GetMode(container)),
                25f, buttonY, 260f, 34f, () =>
                {
                    // The mode flips between the two values, starting from the value currently
                    // stored on the chest.
                    ChestMode next = ChestCategories.GetMode(_panelFor) == ChestMode.Strict ? ChestMode.Overflow : ChestMode.Strict;
                    ChestCategories.SetMode(_panelFor, next);
                    UiKit.SetButtonText(modeBtn, ModeLabel(next));
                });
            UiKit.AddButton(_panel.transform, "$smartchest_manage", 295f, buttonY, 140f, 34f, () =>
            {
                // The chest is kept before Close clears _panelFor, so the manager can come back to
                // it.
                Container keep = _panelFor;
                Close();
                CategoryManagerPanel.Open(keep);
            });
            UiKit.AddButton(_panel.transform, "$smartchest_close", 445f, buttonY, 120f, 34f, Close);

            float prioY = buttonY + 48f;
            GameObject prioLabel = UiKit.AddButton(_panel.transform, PriorityLabel(ChestCategories.GetPriority(container)),
                25f, prioY, 260f, 34f, () => { });
            // A disabled button serves as a display-only priority label.
            prioLabel.GetComponent<Button>().interactable = false;
            UiKit.AddButton(_panel.transform, "-", 295f, prioY, 45f, 34f, () => ChangePriority(prioLabel, -1));
            UiKit.AddButton(_panel.transform, "+", 345f, prioY, 45f, 34f, () => ChangePriority(prioLabel, 1));

            float nameY = prioY + 48f;
            _nameInput = UiKit.AddInput(_panel.transform, "",
                Localization.instance.Localize("$smartchest_new_category_placeholder"), 25f, nameY, 330f, 34f);
            UiKit.AddButton(_panel.transform, "$smartchest_new_category", 365f, nameY, 200f, 34f, AddCategoryFromInput);
        }

        public static void Close()
        {
            if (_panel != null) Object.Destroy(_panel);
            _panel = null;
            _panelFor = null;
            _nameInput = null;
        }

        private static void AddCategoryFromInput()
        {
            if (_nameInput == null || _panelFor == null) return;
            string label = _nameInput.text.Trim();
            if (label.Length == 0) return;
            // Colours are picked round robin by category count: with 8 palette colours and 10
            // categories, index 2 is used.
            string color = UiKit.Palette[CatalogManager.Categories.Count % UiKit.Palette.Length];
            Category created = CatalogManager.AddCustomCategory(label, color);
            ChestCategories.Toggle(_panelFor, created.Id, true);
            // Reopening rebuilds the grid so the new category appears already ticked.
            Open(_panelFor);
        }

        private static void ChangePriority(GameObject label, int delta)
        {
            // The panel does no range checking; it writes current + delta and then shows whatever
            // value ChestCategories holds afterwards.
            ChestCategories.SetPriority(_panelFor, ChestCategories.GetPriority(_panelFor) + delta);
            UiKit.SetButtonText(label, PriorityLabel(ChestCategories.GetPriority(_panelFor)));
        }

        private static string PriorityLabel(int prio) =>
            Localization.instance.Localize("$smartchest_priority") + " : " + prio;

        private static string ModeLabel(ChestMode mode) =>
            Localization.instance.Localize("$smartchest_mode") + " : "
            + Localization.instance.Localize(mode == ChestMode.Strict ? "$smartchest_mode_strict" : "$smartchest_mode_overflow");
    }

    [HarmonyPatch(typeof(InventoryGui), "Update")]
    internal static class InventoryGuiUpdatePatch
    {
        // Pendant la saisie d'un texte, l'inventaire ne traite pas les touches.
        private static bool Prefix()
        {
            // When the prefix returns false, Harmony skips the original Update, but the postfix
            // below still runs, so the panels keep updating while typing.
            return !UiKit.IsTyping;
        }

        private static void Postfix(InventoryGui __instance)
        {
            ChestPanel.OnInventoryUpdate(__instance);
            InventoryButtons.OnInventoryUpdate(__instance);
            ItemEditorPanel.OnInventoryUpdate(__instance);
        }
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Hide))]
    internal static class InventoryGuiHidePatch
    {
        /// <summary>
        /// Every mod panel closes along with the inventory.
        /// </summary>
        private static void Postfix() => Panels.CloseAll();
    }
}
