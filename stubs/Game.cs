// Stand-in for Valheim's own classes (global namespace): only what SmartChest and the host use.
// Inventories do real moves; the network is one local, closed, non-dedicated server.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;

public struct Vector2i
{
    public int x, y;
    public Vector2i(int x, int y) { this.x = x; this.y = y; }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public enum ItemType
        {
            None, Material, Consumable, OneHandedWeapon, Bow, Shield, Helmet, Chest, Ammo, Customization, Legs,
            Hands, Trophy, TwoHandedWeapon, Torch, Misc, Shoulder, Utility, Tool, Attach_Atgeir, Fish,
            TwoHandedWeaponLeft, AmmoNonEquipable
        }

        public class SharedData
        {
            public string m_name = "";
            public ItemType m_itemType = ItemType.Misc;
            public int m_maxStackSize = 1;
            public float m_food;
        }

        public SharedData m_shared = new SharedData();
        public int m_stack = 1;
        public bool m_equipped;
        public Vector2i m_gridPos;
        public GameObject m_dropPrefab;

        public ItemData Clone() => (ItemData)MemberwiseClone();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetTooltip(int stackOverride = -1)
            => m_shared.m_name + "\n" + m_shared.m_itemType + " (" + (stackOverride < 0 ? m_stack : stackOverride) + "/" + m_shared.m_maxStackSize + ")";
    }
}

public class Inventory
{
    public List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    public Action m_onChanged;
    private readonly string m_name;
    private readonly int m_width, m_height;

    public Inventory(string name, Sprite bkg, int w, int h)
    {
        m_name = name;
        m_width = w;
        m_height = h;
    }

    public int GetWidth() => m_width;
    public int GetHeight() => m_height;
    public ItemDrop.ItemData GetItemAt(int x, int y) => m_inventory.FirstOrDefault(i => i.m_gridPos.x == x && i.m_gridPos.y == y);
    public bool ContainsItem(ItemDrop.ItemData item) => m_inventory.Contains(item);

    /// <summary>The game's inventory refresh; the two flags are not used by this stand-in.</summary>
    public void Changed(bool fromSave = false, bool silent = false) => m_onChanged?.Invoke();

    private IEnumerable<ItemDrop.ItemData> PartialStacks(ItemDrop.ItemData item)
        => m_inventory.Where(i => i != item && i.m_shared.m_name == item.m_shared.m_name && i.m_stack < i.m_shared.m_maxStackSize);

    /// <summary>Weapons and tools fill from the top row (the hotbar), the rest from the bottom.</summary>
    private Vector2i? FindEmptySlot(bool topFirst)
    {
        for (int row = 0; row < m_height; row++)
            for (int x = 0; x < m_width; x++)
            {
                int y = topFirst ? row : m_height - 1 - row;
                if (GetItemAt(x, y) == null) return new Vector2i(x, y);
            }
        return null;
    }

    private static bool TopFirst(ItemDrop.ItemData item)
    {
        switch (item.m_shared.m_itemType)
        {
            case ItemDrop.ItemData.ItemType.OneHandedWeapon:
            case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
            case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
            case ItemDrop.ItemData.ItemType.Bow:
            case ItemDrop.ItemData.ItemType.Shield:
            case ItemDrop.ItemData.ItemType.Tool:
            case ItemDrop.ItemData.ItemType.Torch:
                return true;
            default:
                return false;
        }
    }

    public bool CanAddItem(ItemDrop.ItemData item, int stack = -1)
    {
        if (stack < 0) stack = item.m_stack;
        int room = PartialStacks(item).Sum(i => i.m_shared.m_maxStackSize - i.m_stack);
        room += (m_width * m_height - m_inventory.Count) * item.m_shared.m_maxStackSize;
        return room >= stack;
    }

    /// <summary>Adds the whole stack or nothing: onto partial stacks first, then into empty slots.</summary>
    public bool AddItem(ItemDrop.ItemData item)
    {
        if (!CanAddItem(item)) return false;
        Fill(item, item.m_stack);
        Changed();
        return true;
    }

    /// <summary>Host side: puts the item at that slot when it is free, else anywhere.</summary>
    public bool AddItem(ItemDrop.ItemData item, int x, int y)
    {
        if (GetItemAt(x, y) != null || x >= m_width || y >= m_height) return AddItem(item);
        item.m_gridPos = new Vector2i(x, y);
        m_inventory.Add(item);
        Changed();
        return true;
    }

    /// <summary>Moves as much of the stack as fits and leaves the rest in from.</summary>
    public void MoveItemToThis(Inventory from, ItemDrop.ItemData item)
    {
        int before = item.m_stack;
        int left = Fill(item, item.m_stack);
        if (left == 0) from.RemoveItem(item);
        else if (left != before) from.Changed();
        Changed();
    }

    /// <summary>Places amount units of item here; returns what did not fit (item keeps that count).</summary>
    private int Fill(ItemDrop.ItemData item, int amount)
    {
        foreach (ItemDrop.ItemData stack in PartialStacks(item).ToList())
        {
            int n = Math.Min(amount, stack.m_shared.m_maxStackSize - stack.m_stack);
            stack.m_stack += n;
            amount -= n;
            if (amount == 0) return 0;
        }
        while (amount > 0 && FindEmptySlot(TopFirst(item)) is Vector2i slot)
        {
            int n = Math.Min(amount, item.m_shared.m_maxStackSize);
            ItemDrop.ItemData placed = n == amount && !m_inventory.Contains(item) ? item : item.Clone();
            placed.m_stack = n;
            placed.m_gridPos = slot;
            m_inventory.Add(placed);
            amount -= n;
        }
        if (amount > 0) item.m_stack = amount;
        return amount;
    }

    public bool RemoveItem(ItemDrop.ItemData item)
    {
        bool removed = m_inventory.Remove(item);
        if (removed) Changed();
        return removed;
    }
}

public class Character : MonoBehaviour
{
    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
        => System.Console.WriteLine("[" + type + "] " + Localization.instance.Localize(msg));
}

public class Humanoid : Character
{
    protected Inventory m_inventory = new Inventory("Inventory", null, 8, 4);
    public Inventory GetInventory() => m_inventory;
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
    /// <summary>
    /// This stub returns a fixed id, whereas the game gives each player an id of its own.
    /// </summary>
    public long GetPlayerID() => 1L;
}

public class MessageHud
{
    public enum MessageType { TopLeft = 1, Center = 2 }
}

public class Piece : MonoBehaviour
{
    public long m_creator;
    public bool IsPlacedByPlayer() => m_creator != 0L;
}

public class TombStone : MonoBehaviour { }
public class Ship : MonoBehaviour { }

public class Vagon : MonoBehaviour
{
    public bool InUse() => false;
}

public class WearNTear : MonoBehaviour
{
    public int m_highlightFrame = -1;
    /// <summary>
    /// This stub only records the frame, whereas the game also tints the piece's renderers.
    /// </summary>
    public void Highlight() => m_highlightFrame = Time.frameCount;
}

public static class PrivateArea
{
    /// <summary>The host's world has no wards, so every place is open.</summary>
    public static bool CheckAccess(Vector3 point, float radius = 0f, bool flash = true, bool wardCheck = false) => true;
}

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;
    private void Awake() => instance = this;
}

public class Container : MonoBehaviour
{
    public string m_name = "$piece_chestwood";
    public int m_width = 5;
    public int m_height = 2;
    public bool m_checkGuardStone = true;
    public bool m_inUse;
    public ZNetView m_nview;
    public Piece m_piece;
    public Vagon m_wagon;
    private Inventory m_inventory;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_piece == null) m_piece = GetComponent<Piece>();
        m_inventory = new Inventory(m_name, null, m_width, m_height);
        m_inventory.m_onChanged = Save;
    }

    public Inventory GetInventory() => m_inventory;
    public bool IsInUse() => m_inUse;
    /// <summary>
    /// This stub lets every player in, whereas the game refuses a private chest to anyone but its
    /// creator.
    /// </summary>
    public bool CheckAccess(long playerID) => true;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText() => Localization.instance.Localize(m_name);

    /// <summary>Writes the items to the ZDO, as the game does to keep them.</summary>
    public void Save()
    {
        ZDO zdo = m_nview != null ? m_nview.GetZDO() : null;
        // The text here is name:stack pairs joined by ';'. The game stores its packed inventory
        // data, encoded as base64, under this key.
        zdo?.Set("items", string.Join(";", m_inventory.m_inventory.Select(i => i.m_shared.m_name + ":" + i.m_stack)));
    }
}

public struct ZDOID
{
    public long UserID;
    public uint ID;
    public ZDOID(long userID, uint id) { UserID = userID; ID = id; }
}

public class ZDO
{
    private static uint _next;
    private readonly Dictionary<string, string> _strings = new Dictionary<string, string>();
    private readonly Dictionary<string, int> _ints = new Dictionary<string, int>();
    public ZDOID m_uid;
    private long _owner;

    public ZDO(long owner)
    {
        _owner = owner;
        m_uid = new ZDOID(owner, ++_next);
    }

    public string GetString(string name, string defaultValue = "") => _strings.TryGetValue(name, out string v) ? v : defaultValue;
    public int GetInt(string name, int defaultValue = 0) => _ints.TryGetValue(name, out int v) ? v : defaultValue;
    public void Set(string name, string value) => _strings[name] = value;
    public void Set(string name, int value) => _ints[name] = value;
    public bool IsOwner() => _owner == ZNet.GetUID();
    public void SetOwner(long uid) => _owner = uid;
}

public class ZDOMan
{
    public static ZDOMan instance = new ZDOMan();

    /// <summary>Nobody else is connected, so there is no one to send to.</summary>
    public void ForceSendZDO(long peerID, ZDOID id) { }
}

public class ZNetPeer { }

public class ZNet : MonoBehaviour
{
    public static ZNet instance;
    public static bool m_openServer;
    public static bool m_publicServer;
    private void Awake() => instance = this;
    /// <summary>
    /// This stub returns a fixed id, whereas the game's id is generated for each session.
    /// </summary>
    public static long GetUID() => 1000L;
    public bool IsServer() => true;
    public bool IsDedicated() => false;
    public List<ZNetPeer> GetConnectedPeers() => new List<ZNetPeer>();
}

public class ZNetView : MonoBehaviour
{
    private ZDO m_zdo;
    private void Awake() => m_zdo = new ZDO(ZNet.GetUID());
    public bool IsValid() => m_zdo != null;
    public ZDO GetZDO() => m_zdo;
    public bool IsOwner() => m_zdo != null && m_zdo.IsOwner();
    public void ClaimOwnership() => m_zdo?.SetOwner(ZNet.GetUID());
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    private void Awake() => instance = this;
    public GameObject GetItemPrefab(string name) => m_items.FirstOrDefault(p => p.name == name);
}

public class Localization
{
    private static Localization _instance;
    public static Localization instance => _instance ?? (_instance = new Localization());
    private readonly Dictionary<string, string> _words = new Dictionary<string, string>();
    private string _language = "English";

    public string GetSelectedLanguage() => _language;
    public void SetLanguage(string language) => _language = language;
    public void AddWord(string key, string value) => _words[key] = value;

    /// <summary>Replaces each known $token; unknown tokens stay as they are.</summary>
    public string Localize(string text)
        => text == null ? null : Regex.Replace(text, @"\$(\w+)", m => _words.TryGetValue(m.Groups[1].Value, out string w) ? w : m.Value);
}

/// <summary>The game's slot handlers call its pointer callbacks; the host calls these two.</summary>
public class UIInputHandler : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnPointerEnter(PointerEventData eventData) { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnPointerExit(PointerEventData eventData) { }
}

public class InventoryGrid : MonoBehaviour
{
    public class Element
    {
        public Vector2i m_pos;
        public GameObject m_go;
    }

    public List<Element> m_elements = new List<Element>();
    private Inventory m_inventory;

    public Inventory GetInventory() => m_inventory;

    /// <summary>Lays one slot element, with its pointer handler, per slot of the inventory.</summary>
    public void UpdateInventory(Inventory inventory)
    {
        if (inventory == m_inventory) return;
        foreach (Element e in m_elements) Destroy(e.m_go);
        m_elements.Clear();
        m_inventory = inventory;
        if (inventory == null) return;
        for (int y = 0; y < inventory.GetHeight(); y++)
            for (int x = 0; x < inventory.GetWidth(); x++)
            {
                var go = new GameObject("Slot " + x + "," + y);
                go.transform.SetParent(transform, false);
                go.AddComponent<UIInputHandler>();
                m_elements.Add(new Element { m_pos = new Vector2i(x, y), m_go = go });
            }
    }
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    public Container m_currentContainer;
    public RectTransform m_player;
    public RectTransform m_container;
    public InventoryGrid m_playerGrid;
    public InventoryGrid m_containerGrid;
    private bool m_visible;

    private void Awake() => instance = this;
    public static bool IsVisible() => instance != null && instance.m_visible;
    public bool IsContainerOpen() => m_currentContainer != null;

    public void Show(Container container)
    {
        m_visible = true;
        m_currentContainer = container;
        m_player.gameObject.SetActive(true);
        m_container.gameObject.SetActive(container != null);
        m_playerGrid.UpdateInventory(Player.m_localPlayer.GetInventory());
        m_containerGrid.UpdateInventory(container != null ? container.GetInventory() : null);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Hide()
    {
        m_visible = false;
        m_currentContainer = null;
        m_player.gameObject.SetActive(false);
        m_container.gameObject.SetActive(false);
    }

    /// <summary>The inventory key and Escape close the screen, as in the game.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        if (m_visible && (Input.GetKeyDown(KeyCode.Tab) || Input.GetKeyDown(KeyCode.Escape))) Hide();
    }
}

public class Chat : MonoBehaviour
{
    public static Chat instance;
    /// <summary>
    /// This stub always returns false, so chat never blocks input. The game reports whether the
    /// chat field has focus.
    /// </summary>
    public bool HasFocus() => false;
}

public class Console : MonoBehaviour
{
    public static Console instance;
    public static readonly Dictionary<string, Action<string[]>> Commands = new Dictionary<string, Action<string[]>>();
    private void Awake() => instance = this;
    /// <summary>
    /// This stub always returns false, whereas the game reports whether the console is open.
    /// </summary>
    public static bool IsVisible() => false;
    public void Print(string text) => System.Console.WriteLine("[Console] " + text);

    /// <summary>Runs "name arg arg…" as the console's input line does.</summary>
    public void TryRunCommand(string text)
    {
        string[] parts = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) return;
        if (Commands.TryGetValue(parts[0], out Action<string[]> run)) run(parts.Skip(1).ToArray());
        else Print("Unknown command " + parts[0]);
    }
}

public static class TextInput
{
    public static bool IsVisible() => false;
}

public static class Menu
{
    public static bool IsVisible() => false;
}

public class Minimap : MonoBehaviour
{
    public enum MapMode { None, Small, Large }
    public static Minimap instance;
    public MapMode m_mode = MapMode.Small;
}
