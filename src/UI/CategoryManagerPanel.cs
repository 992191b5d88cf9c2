/*
 * Builds a panel listing every catalog category in two columns. Each row has a colour button that
 * cycles the colour, a name field that renames on end of edit, and an action button. For default
 * categories that button hides or shows them; for custom ones it deletes them after two clicks.
 * Any change except a rename rebuilds the whole panel through Refresh. Back returns to the chest
 * panel when the same chest is still open. All state is static, so only one of these panels exists
 * at a time.
 */
using System.Collections.Generic;
using SmartChest.Catalog;
using SmartChest.Chests;
using UnityEngine;
using UnityEngine.UI;

namespace SmartChest.UI
{
    public static class CategoryManagerPanel
    {
        private const float RowHeight = 38f;
        private const float ColWidth = 380f;
        private const float PanelWidth = 800f;

        private static GameObject _panel;
        private static Container _returnTo;
        /// <summary>
        /// Id of the custom category whose delete button has been clicked once and now shows the
        /// confirm label.
        /// </summary>
        private static string _pendingDelete;

        public static bool IsOpen => _panel != null;

        public static void Open(Container returnTo)
        {
            Panels.CloseAll();
            _returnTo = returnTo;

            var cats = new List<Category>(CatalogManager.Categories);
            // Rows per column round up: 7 categories give 4 rows, and a panel height of 80 + 4 ×
            // 38 + 70 = 302.
            int perCol = (cats.Count + 1) / 2;
            float panelHeight = 80f + perCol * RowHeight + 70f;
            _panel = UiKit.CreatePanel(PanelWidth, panelHeight);
            UiKit.AddText(_panel.transform, Localization.instance.Localize("$smartchest_manage_title"),
                20f, 15f, PanelWidth - 40f, 30f, 22,
                Jotunn.Managers.GUIManager.Instance.ValheimOrange);

            for (int i = 0; i < cats.Count; i++)
            {
                Category cat = cats[i];
                string id = cat.Id;
                // Even indices fill the left column and odd ones the right. For example, index 5
                // lands at x = 400, y = 136.
                float x = 20f + (i % 2) * ColWidth;
                float y = 60f + (i / 2) * RowHeight;

                // The callback looks the category up by id at click time, not through the captured
                // cat, so it sees the current colour. It does nothing if the category was removed.
                Image dot = UiKit.AddButton(_panel.transform, "", x, y, 30f, 30f, () =>
                {
                    Category current = CatalogManager.GetCategory(id);
                    if (current == null) return;
                    CatalogManager.UpdateCategory(id, null, UiKit.NextColor(current.Color));
                    Refresh();
                }).GetComponent<Image>();
                if (dot != null && ColorUtility.TryParseHtmlString("#" + cat.Color, out Color c))
                    dot.color = c;

                InputField name = UiKit.AddInput(_panel.transform, cat.DisplayName, "", x + 36f, y, 210f, 30f);
                string original = cat.DisplayName;
                name.onEndEdit.AddListener(text =>
                {
                    string t = (text ?? "").Trim();
                    if (t.Length == 0 || t == original) return;
                    CatalogManager.UpdateCategory(id, t, null);
                    // The panel isn't rebuilt, so the next edit compares with this name.
                    original = t;
                });
                if (cat.Hidden)
                {
                    var label = name.textComponent;
                    if (label != null) label.color = new Color(0.6f, 0.6f, 0.6f);
                }

                // Default categories toggle hidden; custom ones show delete, or confirm while they
                // are the pending delete.
                string actionKey = cat.IsDefault
                    ? (cat.Hidden ? "$smartchest_show" : "$smartchest_hide")
                    : (_pendingDelete == id ? "$smartchest_confirm" : "$smartchest_delete");
                UiKit.AddButton(_panel.transform, actionKey, x + 252f, y, 110f, 30f, () =>
                {
                    Category current = CatalogManager.GetCategory(id);
                    if (current == null) return;
                    // Default categories can only be hidden. A custom category needs two clicks:
                    // the first marks it pending and rebuilds the panel with the confirm label,
                    // the second removes it.
                    if (current.IsDefault)
                        CatalogManager.SetHidden(id, !current.Hidden);
                    else if (_pendingDelete == id)
                    {
                        CatalogManager.RemoveCategory(id);
                        _pendingDelete = null;
                    }
                    else
                        _pendingDelete = id;
                    Refresh();
                });
            }

            float buttonY = 60f + perCol * RowHeight + 15f;
            UiKit.AddButton(_panel.transform, "$smartchest_back", PanelWidth - 170f, buttonY, 150f, 34f, Back);
        }

        private static void Refresh()
        {
            // Both values are copied before reopening, and the pending delete is written back
            // afterwards, so a first delete click stays armed across the rebuild.
            Container keep = _returnTo;
            string pending = _pendingDelete;
            Open(keep);
            _pendingDelete = pending;
        }

        private static void Back()
        {
            Container container = _returnTo;
            // Leaving the panel disarms any pending delete.
            _pendingDelete = null;
            Close();
            // The chest panel is reopened only if the inventory still shows the same chest;
            // otherwise the panel just closes.
            if (container != null && InventoryGui.instance != null
                && InventoryGui.instance.m_currentContainer == container)
            {
                ChestPanel.Open(container);
            }
        }

        public static void Close()
        {
            if (_panel != null) Object.Destroy(_panel);
            _panel = null;
            _returnTo = null;
        }
    }
}
