// Stand-in for the game starting BepInEx: loads Jotunn, SmartChest and the named mods through the
// Chainloader, builds a small world, then turns each command line read from standard input into
// what a player does and runs one frame after it. See README.md for the commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Bootstrap;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Program
{
    private const float FrameTime = 0.1f;
    private static readonly Dictionary<string, Container> _chests = new Dictionary<string, Container>();
    private static string _pluginGuid;
    private static UIInputHandler _hovered;

    public static int Main(string[] args)
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        var mods = new List<string>();
        string language = "English";
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--mod") mods.Add(args[i + 1]);
            else if (args[i] == "--lang") language = args[i + 1];
        }
        Boot(mods, language);
        string line;
        while ((line = System.Console.ReadLine()) != null)
        {
            if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) continue;
            System.Console.WriteLine("> " + line.Trim());
            try { Run(line.Trim().Split(' ')); }
            catch (Exception e) { System.Console.WriteLine("Error: " + (e.InnerException ?? e).Message); }
            Engine.RunFrame(FrameTime);
        }
        return 0;
    }

    private static void Boot(List<string> mods, string language)
    {
        Localization.instance.SetLanguage(language);
        // The game's own words that the host shows.
        Localization.instance.AddWord("piece_chestwood", language == "French" ? "Coffre en bois" : "Wood chest");
        new GameObject("ZNet").AddComponent<ZNet>();
        new GameObject("Console").AddComponent<global::Console>();
        new GameObject("GameCamera").AddComponent<GameCamera>().transform.position = new Vector3(0f, 8f, -8f);
        BuildObjectDB();
        BuildInventoryGui();
        var player = new GameObject("Player").AddComponent<Player>();
        Player.m_localPlayer = player;

        Assembly plugin = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "SmartChest.dll"));
        var types = new List<Type> { typeof(Jotunn.Main) };
        types.AddRange(PluginTypes(plugin));
        _pluginGuid = types[1].GetCustomAttribute<BepInPlugin>().GUID;
        types.AddRange(PluginTypes(typeof(Jotunn.Main).Assembly).Where(t => mods.Contains(t.GetCustomAttribute<BepInPlugin>().GUID)));
        Chainloader.Load(types);
        Engine.RunFrame(FrameTime);
    }

    private static IEnumerable<Type> PluginTypes(Assembly asm)
        => asm.GetTypes().Where(t => t.GetCustomAttribute<BepInPlugin>() != null && t != typeof(Jotunn.Main));

    private static void BuildObjectDB()
    {
        var db = new GameObject("ObjectDB").AddComponent<ObjectDB>();
        void Item(string prefab, string name, ItemDrop.ItemData.ItemType type, int maxStack, float food = 0f)
        {
            var go = new GameObject(prefab);
            var shared = go.AddComponent<ItemDrop>().m_itemData.m_shared;
            shared.m_name = name;
            shared.m_itemType = type;
            shared.m_maxStackSize = maxStack;
            shared.m_food = food;
            db.m_items.Add(go);
        }
        Item("Wood", "Wood", ItemDrop.ItemData.ItemType.Material, 50);
        Item("FineWood", "Fine wood", ItemDrop.ItemData.ItemType.Material, 50);
        Item("Stone", "Stone", ItemDrop.ItemData.ItemType.Material, 50);
        Item("CopperOre", "Copper ore", ItemDrop.ItemData.ItemType.Material, 30);
        Item("Coins", "Coins", ItemDrop.ItemData.ItemType.Misc, 999);
        Item("Raspberry", "Raspberries", ItemDrop.ItemData.ItemType.Consumable, 50, 7f);
        Item("MeadHealthMinor", "Minor healing mead", ItemDrop.ItemData.ItemType.Consumable, 10);
        Item("SwordBronze", "Bronze sword", ItemDrop.ItemData.ItemType.OneHandedWeapon, 1);
        Item("ArmorLeatherChest", "Leather tunic", ItemDrop.ItemData.ItemType.Chest, 1);
        Item("ArrowWood", "Wood arrow", ItemDrop.ItemData.ItemType.Ammo, 100);
        Item("TrophyDeer", "Deer trophy", ItemDrop.ItemData.ItemType.Trophy, 20);
        Item("Hammer", "Hammer", ItemDrop.ItemData.ItemType.Tool, 1);
        Item("Fish1", "Perch", ItemDrop.ItemData.ItemType.Fish, 20);
    }

    private static void BuildInventoryGui()
    {
        var root = new GameObject("InventoryGui");
        RectTransform Panel(string name, float width, float height, float y)
        {
            var go = new GameObject(name);
            go.transform.SetParent(root.transform, false);
            var rect = (RectTransform)go.transform;
            rect.sizeDelta = new Vector2(width, height);
            rect.anchoredPosition = new Vector2(0f, y);
            go.SetActive(false);
            return rect;
        }
        var gui = root.AddComponent<InventoryGui>();
        gui.m_player = Panel("Player", 570f, 300f, -150f);
        gui.m_container = Panel("Container", 570f, 300f, 200f);
        gui.m_playerGrid = gui.m_player.gameObject.AddComponent<InventoryGrid>();
        gui.m_containerGrid = gui.m_container.gameObject.AddComponent<InventoryGrid>();
    }

    private static void Run(string[] a)
    {
        Player player = Player.m_localPlayer;
        Inventory inv = player.GetInventory();
        string rest = a.Length > 1 ? string.Join(" ", a.Skip(1)) : "";
        switch (a[0])
        {
            case "give":
                GameObject prefab = ObjectDB.instance.GetItemPrefab(a[1]) ?? throw new ArgumentException("unknown prefab " + a[1]);
                ItemDrop.ItemData item = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
                item.m_dropPrefab = prefab;
                item.m_stack = a.Length > 2 ? int.Parse(a[2]) : 1;
                if (a.Length > 4) inv.AddItem(item, int.Parse(a[3]), int.Parse(a[4]));
                else inv.AddItem(item);
                break;
            case "chest":
                BuildChest(a[1], F(a[2]), F(a[3]), a.Length > 5 ? int.Parse(a[4]) : 5, a.Length > 5 ? int.Parse(a[5]) : 2,
                    a.Length > 6 ? a[6] : "$piece_chestwood", a.Length > 7 ? a[7] : "player");
                break;
            case "walk":
                player.transform.position = new Vector3(F(a[1]), 0f, F(a[2]));
                break;
            case "open":
                InventoryGui.instance.Show(Chest(a[1]));
                break;
            case "inventory":
                InventoryGui.instance.Show(null);
                break;
            case "close":
                InventoryGui.instance.Hide();
                break;
            case "key":
                Input.Press((KeyCode)Enum.Parse(typeof(KeyCode), a[1], true));
                break;
            case "hover":
                InventoryGrid grid = a.Length > 3 ? InventoryGui.instance.m_containerGrid : InventoryGui.instance.m_playerGrid;
                var element = grid.m_elements.FirstOrDefault(e => e.m_pos.x == int.Parse(a[1]) && e.m_pos.y == int.Parse(a[2]))
                    ?? throw new ArgumentException("no such slot on screen");
                if (_hovered != null) _hovered.OnPointerExit(new PointerEventData());
                _hovered = element.m_go.GetComponent<UIInputHandler>();
                _hovered.OnPointerEnter(new PointerEventData());
                break;
            case "click":
                Click(Find(a[1], w => w is Button || w is Toggle));
                break;
            case "type":
                var field = (InputField)Find(a[1], w => w is InputField);
                field.ActivateInputField();
                field.text = string.Join(" ", a.Skip(2));
                field.DeactivateInputField();
                break;
            case "focus":
                ((InputField)Find(a[1], w => w is InputField)).ActivateInputField();
                break;
            case "use":
                Chest(a[1]).m_nview.GetZDO().Set("InUse", 1);
                break;
            case "look":
                System.Console.WriteLine(Chest(a[1]).GetHoverText());
                break;
            case "tooltip":
                ItemDrop.ItemData held = inv.GetItemAt(int.Parse(a[1]), int.Parse(a[2])) ?? throw new ArgumentException("empty slot");
                System.Console.WriteLine(Localization.instance.Localize(held.GetTooltip()));
                break;
            case "console":
                global::Console.instance.TryRunCommand(rest);
                break;
            case "config":
                string guid = a.Length > 4 ? a[4] : _pluginGuid;
                Chainloader.PluginInfos[guid].Instance.Config[a[1], a[2]].SetSerializedValue(a[3]);
                break;
            case "wait":
                for (int i = (int)Math.Ceiling(F(a[1]) / FrameTime) - 1; i > 0; i--) Engine.RunFrame(FrameTime);
                break;
            case "show":
                Show();
                break;
            default:
                throw new ArgumentException("unknown command " + a[0]);
        }
    }

    private static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    private static Container Chest(string id)
        => _chests.TryGetValue(id, out Container c) ? c : throw new ArgumentException("no chest " + id);

    /// <summary>KIND: player (placed by the player), world (generated, not placed) or tomb.</summary>
    private static void BuildChest(string id, float x, float z, int width, int height, string name, string kind)
    {
        var go = new GameObject(id);
        go.SetActive(false);
        var pos = new Vector3(x, 0f, z);
        go.transform.position = pos;
        go.AddComponent<ZNetView>();
        go.AddComponent<Piece>().m_creator = kind == "world" ? 0L : Player.m_localPlayer.GetPlayerID();
        if (kind == "tomb") go.AddComponent<TombStone>();
        go.AddComponent<WearNTear>();
        go.AddComponent<MeshRenderer>().bounds = new Bounds(pos + Vector3.up * 0.5f, new Vector3(1.5f, 1f, 1f));
        var chest = go.AddComponent<Container>();
        chest.m_name = name;
        chest.m_width = width;
        chest.m_height = height;
        go.SetActive(true);
        _chests[id] = chest;
    }

    private static void Click(Component widget)
    {
        if (widget is Toggle toggle) toggle.isOn = !toggle.isOn;
        else if (((Button)widget).interactable) ((Button)widget).onClick.Invoke();
        else System.Console.WriteLine("(button disabled)");
    }

    /// <summary>"#N" is the N-th widget that show lists; other text matches a label or placeholder.</summary>
    private static Component Find(string what, Func<Component, bool> kind)
    {
        var widgets = Widgets().SelectMany(p => p.Widgets).Where(w => w is Selectable).ToList();
        Component found = what.StartsWith("#")
            ? widgets.ElementAtOrDefault(int.Parse(what.Substring(1)) - 1)
            : widgets.Where(kind).FirstOrDefault(w => Label(w).IndexOf(what, StringComparison.OrdinalIgnoreCase) >= 0
                && (!(w is Button b) || b.interactable));
        return found != null && kind(found) ? found : throw new ArgumentException("nothing on screen matches " + what);
    }

    private static string Label(Component w)
    {
        if (w is InputField f) return f.text + " " + Plain(((Text)f.placeholder)?.text);
        Text t = w is Text own ? own : w.GetComponentInChildren<Text>();
        return Plain(t != null ? t.text : "");
    }

    private static string Plain(string text) => Regex.Replace(text ?? "", "<[^>]+>", "");

    /// <summary>The visible panels and button bars, front layer first, each with its widgets in order.</summary>
    private static List<(GameObject Root, List<Component> Widgets)> Widgets()
    {
        var result = new List<(GameObject, List<Component>)>();
        var gui = InventoryGui.instance;
        foreach (Transform layer in new[] { GUIManager.CustomGUIFront.transform, gui.m_container, gui.m_player })
        {
            if (!layer.gameObject.activeInHierarchy) continue;
            for (int i = 0; i < layer.childCount; i++)
            {
                GameObject root = layer.GetChild(i).gameObject;
                var widgets = new List<Component>();
                Collect(root.transform, widgets);
                if (root.activeInHierarchy && widgets.Count > 0) result.Add((root, widgets));
            }
        }
        return result;
    }

    private static void Collect(Transform t, List<Component> into)
    {
        if (!t.gameObject.activeSelf) return;
        Component widget = (Component)t.gameObject.GetComponent<Button>() ?? (Component)t.gameObject.GetComponent<Toggle>()
            ?? (Component)t.gameObject.GetComponent<InputField>() ?? t.gameObject.GetComponent<Text>();
        if (widget != null) into.Add(widget);
        if (widget is Selectable) return;
        for (int i = 0; i < t.childCount; i++) Collect(t.GetChild(i), into);
    }

    private static void Show()
    {
        var inv = Player.m_localPlayer.GetInventory();
        var pos = Player.m_localPlayer.transform.position;
        System.Console.WriteLine($"Player at {pos.x:0.#},{pos.z:0.#}: {Items(inv)}");
        foreach (var kv in _chests.Where(kv => kv.Value != null))
        {
            Container c = kv.Value;
            System.Console.Write($"Chest {kv.Key} at {c.transform.position.x:0.#},{c.transform.position.z:0.#}: {Items(c.GetInventory())}");
            WearNTear wnt = c.GetComponent<WearNTear>();
            if (wnt != null && wnt.m_highlightFrame >= Time.frameCount - 1) System.Console.Write(" [highlighted]");
            foreach (TextMesh label in c.GetComponentsInChildren<TextMesh>())
                System.Console.Write(" label: " + label.text.Replace("\n", " | "));
            System.Console.WriteLine();
        }
        int n = 0;
        foreach (var (root, widgets) in Widgets())
        {
            var rect = (RectTransform)root.transform;
            System.Console.WriteLine($"[{root.name}] at {rect.anchoredPosition} size {rect.sizeDelta}");
            foreach (Component w in widgets)
            {
                string label = Label(w);
                if (w is Button b) System.Console.WriteLine($"  #{++n} [{label}]{(b.interactable ? "" : " (disabled)")}");
                else if (w is Toggle t) System.Console.WriteLine($"  #{++n} [{(t.isOn ? "x" : " ")}] {label}");
                else if (w is InputField) System.Console.WriteLine($"  #{++n} <{label.Trim()}>");
                else System.Console.WriteLine("  " + label);
            }
        }
    }

    private static string Items(Inventory inv)
        => inv.m_inventory.Count == 0 ? "(empty)" : string.Join(", ", inv.m_inventory
            .OrderBy(i => i.m_gridPos.y).ThenBy(i => i.m_gridPos.x)
            .Select(i => $"{Localization.instance.Localize(i.m_shared.m_name)} x{i.m_stack} ({i.m_gridPos.x},{i.m_gridPos.y})"));
}
