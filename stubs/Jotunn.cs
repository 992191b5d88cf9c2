// Stand-in for Jotunn: its plugin, console commands, translation loading and the GUIManager
// methods that SmartChest's UiKit calls. Widgets are plain GameObjects with UI components.
using System.Collections.Generic;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using Jotunn.Entities;
using Jotunn.Managers;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

namespace Jotunn
{
    [BepInPlugin(ModGuid, "Jotunn", "2.20.0")]
    public class Main : BaseUnityPlugin
    {
        public const string ModGuid = "com.jotunn.jotunn";

        private void Awake() => GUIManager.CustomGUIFront = new GameObject("CustomGUIFront");

        /// <summary>
        /// Once every plugin is loaded, adds Translations/&lt;language&gt;/*.json found beside each
        /// plugin's assembly, English first so the selected language overrides it.
        /// </summary>
        private void Start()
        {
            string language = Localization.instance.GetSelectedLanguage();
            foreach (PluginInfo info in Chainloader.PluginInfos.Values)
                foreach (string lang in new[] { "English", language })
                {
                    string dir = Path.Combine(Path.GetDirectoryName(info.Location), "Translations", lang);
                    if (!Directory.Exists(dir)) continue;
                    foreach (string file in Directory.GetFiles(dir, "*.json"))
                        foreach (var kv in JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file)))
                            Localization.instance.AddWord(kv.Key, kv.Value);
                }
        }
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel { NotEnforced, EveryoneMustHaveMod }
    public enum VersionStrictness { None, Minor }

    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class NetworkCompatibilityAttribute : System.Attribute
    {
        public CompatibilityLevel EnforceModOnClients { get; }
        public VersionStrictness EnforceSameVersion { get; }
        public NetworkCompatibilityAttribute(CompatibilityLevel enforceModOnClients, VersionStrictness enforceSameVersion)
        {
            EnforceModOnClients = enforceModOnClients;
            EnforceSameVersion = enforceSameVersion;
        }
    }
}

namespace Jotunn.Entities
{
    public abstract class ConsoleCommand
    {
        public abstract string Name { get; }
        public abstract string Help { get; }
        public abstract void Run(string[] args);
    }
}

namespace Jotunn.Managers
{
    public class CommandManager
    {
        public static CommandManager Instance { get; } = new CommandManager();
        public void AddConsoleCommand(ConsoleCommand cmd) => global::Console.Commands[cmd.Name] = cmd.Run;
    }

    public class GUIManager
    {
        public static GUIManager Instance { get; } = new GUIManager();
        public static GameObject CustomGUIFront { get; internal set; }
        public Color ValheimOrange { get; } = new Color(0.859f, 0.573f, 0.243f);
        public Font AveriaSerifBold { get; } = new Font { name = "AveriaSerifLibre-Bold" };

        private static GameObject Create(string name, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position, float width, float height)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            var rect = (RectTransform)go.transform;
            rect.anchorMin = anchorMin;
            rect.anchorMax = anchorMax;
            rect.anchoredPosition = position;
            rect.sizeDelta = new Vector2(width, height);
            return go;
        }

        private static Text AddLabel(GameObject go, string name, string text)
        {
            var label = new GameObject(name);
            label.transform.SetParent(go.transform, false);
            Text t = label.AddComponent<Text>();
            t.text = text;
            return t;
        }

        /// <summary>
        /// The draggable argument is ignored in this stub, whereas Jotunn adds drag handling to the
        /// panel when it is true.
        /// </summary>
        public GameObject CreateWoodpanel(Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position, float width = 0f, float height = 0f, bool draggable = true)
        {
            GameObject go = Create("Woodpanel", parent, anchorMin, anchorMax, position, width, height);
            go.AddComponent<Image>();
            return go;
        }

        /// <summary>
        /// The outline, outlineColor and addContentSizeFitter arguments are ignored in this stub,
        /// whereas Jotunn adds an Outline and a ContentSizeFitter to the text when they are set.
        /// </summary>
        public GameObject CreateText(string text, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position, Font font, int fontSize, Color color, bool outline, Color outlineColor, float width, float height, bool addContentSizeFitter)
        {
            GameObject go = Create("Text", parent, anchorMin, anchorMax, position, width, height);
            Text t = go.AddComponent<Text>();
            t.text = text;
            t.font = font;
            t.fontSize = fontSize;
            t.color = color;
            return go;
        }

        public GameObject CreateButton(string text, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position, float width = 0f, float height = 0f)
        {
            GameObject go = Create("Button", parent, anchorMin, anchorMax, position, width, height);
            go.AddComponent<Image>();
            go.AddComponent<Button>();
            AddLabel(go, "Text", text);
            return go;
        }

        /// <summary>
        /// The contentType and fontSize arguments are ignored in this stub, whereas Jotunn applies
        /// them to the field and its text.
        /// </summary>
        public GameObject CreateInputField(Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position, InputField.ContentType contentType = InputField.ContentType.Standard, string placeholderText = "", int fontSize = 16, float width = 0f, float height = 0f)
        {
            GameObject go = Create("InputField", parent, anchorMin, anchorMax, position, width, height);
            go.AddComponent<Image>();
            InputField field = go.AddComponent<InputField>();
            field.placeholder = AddLabel(go, "Placeholder", placeholderText);
            field.textComponent = AddLabel(go, "Text", "");
            return go;
        }

        public GameObject CreateToggle(Transform parent, float width, float height)
        {
            GameObject go = Create("Toggle", parent, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, width, height);
            go.AddComponent<Toggle>();
            AddLabel(go, "Label", "");
            return go;
        }
    }
}
