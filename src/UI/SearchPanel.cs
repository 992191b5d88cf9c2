/*
 * Opens a small panel with a text field and a button that runs Search on the field's text. Search
 * clears earlier highlights, then checks every registered container that ModCompat accepts and
 * that lies within SearchRadius of the local player. Each chest holding a matching item name
 * flashes for SearchDuration. A centre-screen message then gives the number of matching chests.
 */
using System;
using System.Linq;
using SmartChest.Chests;
using SmartChest.Compat;
using UnityEngine;
using UnityEngine.UI;

namespace SmartChest.UI
{
    /// <summary>
    /// Finds the nearby chests holding an item whose name contains the searched text, and makes
    /// them glow with a label listing what matched.
    /// </summary>
    public static class SearchPanel
    {
        private const float PanelWidth = 440f;

        private static GameObject _panel;
        private static InputField _input;

        public static bool IsOpen => _panel != null;

        public static void Toggle()
        {
            if (IsOpen) Close();
            else Open();
        }

        public static void Open()
        {
            Panels.CloseAll();
            _panel = UiKit.CreatePanel(PanelWidth, 120f);
            UiKit.AddText(_panel.transform, Localization.instance.Localize("$smartchest_search"),
                20f, 15f, PanelWidth - 40f, 30f, 22, Jotunn.Managers.GUIManager.Instance.ValheimOrange);
            _input = UiKit.AddInput(_panel.transform, "", "$smartchest_search_placeholder", 20f, 60f, 260f, 34f);
            UiKit.AddButton(_panel.transform, "$smartchest_search_go", 290f, 60f, 130f, 34f, () => Search(_input.text));
        }

        public static void Close()
        {
            if (_panel != null) UnityEngine.Object.Destroy(_panel);
            _panel = null;
            _input = null;
        }

        private static void Search(string text)
        {
            // A blank or null query, or no local player, returns before ClearAll, so the earlier
            // highlights stay.
            string query = (text ?? "").Trim();
            Player player = Player.m_localPlayer;
            if (query.Length == 0 || player == null) return;
            ChestHighlight.ClearAll();

            int found = 0;
            foreach (Container chest in ContainerRegistry.All())
            {
                // Distance is measured in 3D, so height difference counts toward the radius.
                if (!ModCompat.IsEligibleChest(chest)
                    || Vector3.Distance(player.transform.position, chest.transform.position) > Plugin.SearchRadius.Value)
                    continue;
                // One line per matching item name, with the chest's total of it.
                var lines = chest.GetInventory().m_inventory
                    .Select(i => (Name: Localization.instance.Localize(i.m_shared.m_name), i.m_stack))
                    .Where(i => i.Name.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0)
                    .GroupBy(i => i.Name)
                    .Select(g => $"{g.Key} x{g.Sum(i => i.m_stack)}")
                    .ToList();
                // A chest with no match is neither flashed nor counted.
                if (lines.Count == 0) continue;
                // The label is one line per name. For example, stacks of 20 and 15 with the
                // localized name "Wood" make the line "Wood x35".
                ChestHighlight.Flash(chest, Plugin.SearchDuration.Value, string.Join("\n", lines));
                found++;
            }
            // The found text is localized first and then filled in with the count.
            player.Message(MessageHud.MessageType.Center, found > 0
                ? string.Format(Localization.instance.Localize("$smartchest_search_found"), found)
                : "$smartchest_search_none");
        }
    }
}
