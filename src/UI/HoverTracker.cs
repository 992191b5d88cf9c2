/*
 * Patches UIInputHandler's pointer enter and exit at runtime so that ItemEditorPanel learns which
 * UI object the pointer is over. The methods are looked up by reflection and each one is patched
 * only if found. If either is missing, a warning is logged. Any exception is caught and logged, so
 * a failure disables hover tracking but lets the plugin finish loading.
 */
using System.Reflection;
using HarmonyLib;
using UnityEngine.EventSystems;

namespace SmartChest.UI
{
    // Pour la touche K : InventoryGui ne garde pas trace de l'objet survolé, et le pointeur peut être
    // sur une case vide lorsqu'on appuie. On mémorise donc le dernier UIInputHandler survolé.
    internal static class HoverTracker
    {
        internal static void Init(Harmony harmony)
        {
            try
            {
                // AccessTools.Method returns null when no method matches the name and parameter
                // types, so each patch is applied on its own.
                MethodInfo enter = AccessTools.Method(typeof(UIInputHandler), "OnPointerEnter", new[] { typeof(PointerEventData) });
                MethodInfo exit = AccessTools.Method(typeof(UIInputHandler), "OnPointerExit", new[] { typeof(PointerEventData) });
                if (enter != null)
                    harmony.Patch(enter, postfix: new HarmonyMethod(typeof(HoverTracker), nameof(EnterPostfix)));
                if (exit != null)
                    harmony.Patch(exit, postfix: new HarmonyMethod(typeof(HoverTracker), nameof(ExitPostfix)));
                if (enter == null || exit == null)
                    Plugin.Log.LogWarning("UIInputHandler.OnPointerEnter/Exit introuvable : la touche K ne pourra pas détecter l'objet survolé.");
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogWarning("Suivi du survol désactivé : " + e.Message);
            }
        }

        private static void ExitPostfix(UIInputHandler __instance)
        {
            // Exit passes the object that was left, which lets ItemEditorPanel decide whether to
            // forget the remembered hover.
            ItemEditorPanel.ClearHovered(__instance.gameObject);
        }

        private static void EnterPostfix(UIInputHandler __instance)
        {
            ItemEditorPanel.SetHovered(__instance.gameObject);
        }
    }
}
