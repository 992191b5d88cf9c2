/*
 * Builds the plugin's widgets through Jotunn's GUIManager. At turns each caller's top-left box
 * into a centre point for top-left anchors. Every input field made here is tracked so IsTyping can
 * tell when one has focus. The category toggle grid is laid out here, and CategoryGridHeight gives
 * its height. CreateButtonBar places button rows or columns just outside a parent. Palette and
 * NextColor cycle through colour codes.
 */
using System;
using System.Collections.Generic;
using Jotunn.Managers;
using SmartChest.Catalog;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SmartChest.UI
{
    /// <summary>
    /// Widgets of the plugin's panels, built on Jotunn's GUIManager. Positions are measured from
    /// the parent's top-left corner; button texts and placeholders are localized here.
    /// </summary>
    public static class UiKit
    {
        /// <summary>
        /// Upper-case hex without '#'. NextColor upper-cases its input before looking it up here.
        /// </summary>
        public static readonly string[] Palette =
            { "E6194B", "3CB44B", "FFE119", "4363D8", "F58231", "911EB4", "46F0F0", "F032E6" };

        private const int GridColumns = 3;
        private const float ToggleWidth = 180f;
        private const float ToggleHeight = 30f;
        private const float BarButtonHeight = 34f;
        private const float BarGap = 6f;
        private static readonly Vector2 TopLeft = new Vector2(0f, 1f);
        /// <summary>
        /// Every field created by AddInput, kept so IsTyping can scan them.
        /// </summary>
        private static readonly List<InputField> _inputs = new List<InputField>();

        /// <summary>Vrai tant qu'un champ de saisie du mod a le focus.</summary>
        public static bool IsTyping
        {
            get
            {
                // A destroyed field compares equal to null in Unity, so fields from closed panels
                // are dropped on each read.
                _inputs.RemoveAll(f => f == null);
                return _inputs.Exists(f => f.isFocused);
            }
        }

        /// <summary>The palette colour after hex, or the first one when hex is not in it.</summary>
        public static string NextColor(string hex)
            => Palette[(Array.IndexOf(Palette, (hex ?? "").ToUpperInvariant()) + 1) % Palette.Length];

        /// <summary>
        /// Every panel is a wood panel centred on Jotunn's front GUI layer.
        /// </summary>
        public static GameObject CreatePanel(float width, float height)
            => GUIManager.Instance.CreateWoodpanel(GUIManager.CustomGUIFront.transform, new Vector2(0.5f, 0.5f),
                new Vector2(0.5f, 0.5f), Vector2.zero, width, height, false);

        /// <summary>
        /// Unlike buttons, this text is not localized here, so callers pass it already localized.
        /// It is drawn with a black outline.
        /// </summary>
        public static Text AddText(Transform parent, string text, float x, float y, float width, float height, int fontSize, Color color)
            => GUIManager.Instance.CreateText(text, parent, TopLeft, TopLeft, At(x, y, width, height),
                GUIManager.Instance.AveriaSerifBold, fontSize, color, true, Color.black, width, height, false).GetComponent<Text>();

        public static GameObject AddButton(Transform parent, string text, float x, float y, float width, float height, UnityAction action)
        {
            // The label is localized here, so callers pass a $ token. The action is added to
            // onClick.
            GameObject go = GUIManager.Instance.CreateButton(Localization.instance.Localize(text), parent, TopLeft, TopLeft,
                At(x, y, width, height), width, height);
            go.GetComponent<Button>().onClick.AddListener(action);
            return go;
        }

        public static InputField AddInput(Transform parent, string text, string placeholder, float x, float y, float width, float height)
        {
            // Only the placeholder is localized. The starting text is used as given, and null
            // becomes empty.
            InputField field = GUIManager.Instance.CreateInputField(parent, TopLeft, TopLeft, At(x, y, width, height),
                InputField.ContentType.Standard, Localization.instance.Localize(placeholder), 16, width, height).GetComponent<InputField>();
            field.text = text ?? "";
            _inputs.Add(field);
            return field;
        }

        public static void SetButtonText(GameObject button, string text)
        {
            Text label = button.GetComponentInChildren<Text>();
            // A button with no Text child is left unchanged.
            if (label != null) label.text = Localization.instance.Localize(text);
        }

        /// <summary>
        /// The row count is the visible count divided by three and rounded up, times 30. For
        /// example, 7 categories give (7+2)/3 = 3 rows, which is 90. No categories give 0.
        /// </summary>
        public static float CategoryGridHeight()
            => (CatalogManager.VisibleCategories().Count + GridColumns - 1) / GridColumns * ToggleHeight;

        /// <summary>
        /// One toggle per visible category. isOn is set before the listener is added, so building
        /// the grid calls nothing.
        /// </summary>
        public static void AddCategoryGrid(Transform parent, float y, ICollection<string> selectedIds, Action<string, bool> onToggle)
        {
            // The list and its order must match CategoryGridHeight, which reads the same
            // VisibleCategories.
            List<Category> cats = CatalogManager.VisibleCategories();
            for (int i = 0; i < cats.Count; i++)
            {
                string id = cats[i].Id;
                GameObject go = GUIManager.Instance.CreateToggle(parent, ToggleWidth, ToggleHeight);
                var rect = (RectTransform)go.transform;
                rect.anchorMin = rect.anchorMax = TopLeft;
                // The column is i mod 3 and the row is i div 3, with columns 185 apart starting at
                // x 20. For example, the fifth toggle (i = 4) goes to column 1, row 1, which is x
                // 205 and y plus 30.
                rect.anchoredPosition = At(20f + i % GridColumns * (ToggleWidth + 5f), y + i / GridColumns * ToggleHeight, ToggleWidth, ToggleHeight);
                // The colour goes into a rich-text colour tag, so it must be hex without '#'.
                go.GetComponentInChildren<Text>().text = $"<color=#{cats[i].Color}>{cats[i].DisplayName}</color>";
                Toggle toggle = go.GetComponent<Toggle>();
                toggle.isOn = selectedIds.Contains(id);
                // id is a fresh local on each pass, so each listener reports its own category.
                toggle.onValueChanged.AddListener(on => onToggle(id, on));
            }
        }

        /// <summary>
        /// A row of buttons above or below the parent, or a column left or right of it.
        /// </summary>
        public static GameObject CreateButtonBar(Transform parent, string name, ButtonPlacement placement, Vector2 offset,
            float width, string[] labels, UnityAction[] actions)
        {
            // The bar is not placed through At. Place anchors it to one edge of the parent and
            // sets its pivot on the opposite edge, so the bar sits just outside the parent, one
            // gap away.
            var bar = new GameObject(name);
            bar.transform.SetParent(parent, false);
            var rect = (RectTransform)bar.transform;
            bool row = placement == ButtonPlacement.Dessus || placement == ButtonPlacement.Dessous;
            int n = labels.Length;
            // The size covers n buttons plus the gaps between them. For example, 3 buttons of
            // width 100 make 312 by 34 in a row, or width by 114 in a column.
            rect.sizeDelta = row
                ? new Vector2(n * width + (n - 1) * BarGap, BarButtonHeight)
                : new Vector2(width, n * BarButtonHeight + (n - 1) * BarGap);
            // Any placement other than Dessus, Dessous or Gauche falls to the default, which puts
            // the bar right of the parent, aligned with its top.
            switch (placement)
            {
                case ButtonPlacement.Dessus:
                    Place(rect, new Vector2(0.5f, 1f), new Vector2(0.5f, 0f), new Vector2(0f, BarGap));
                    break;
                case ButtonPlacement.Dessous:
                    Place(rect, new Vector2(0.5f, 0f), new Vector2(0.5f, 1f), new Vector2(0f, -BarGap));
                    break;
                case ButtonPlacement.Gauche:
                    Place(rect, new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(-BarGap, 0f));
                    break;
                default:
                    Place(rect, new Vector2(1f, 1f), new Vector2(0f, 1f), new Vector2(BarGap, 0f));
                    break;
            }
            // The offset is added after placement, so it shifts the bar from its edge position
            // rather than replacing that position.
            rect.anchoredPosition += offset;
            // Labels and actions are matched by index, so actions needs at least as many entries
            // as labels.
            for (int i = 0; i < n; i++)
            {
                float x = row ? i * (width + BarGap) : 0f;
                float y = row ? 0f : i * (BarButtonHeight + BarGap);
                AddButton(bar.transform, labels[i], x, y, width, BarButtonHeight, actions[i]);
            }
            return bar;
        }

        private static void Place(RectTransform rect, Vector2 anchor, Vector2 pivot, Vector2 position)
        {
            rect.anchorMin = rect.anchorMax = anchor;
            rect.pivot = pivot;
            rect.anchoredPosition = position;
        }

        /// <summary>The centre of a box given by its top-left corner, in top-left anchored space.</summary>
        private static Vector2 At(float x, float y, float width, float height)
            => new Vector2(x + width / 2f, -y - height / 2f);
    }
}
