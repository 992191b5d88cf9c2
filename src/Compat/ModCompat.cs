/*
 * Detects which companion mods are loaded through the BepInEx plugin table and reaches into them
 * only by reflection, so each helper gives a neutral answer when a mod is absent or its members
 * can't be found. Found types, fields and methods are cached in static fields, and per-mod failure
 * flags stop any retry after the first error. IsEligibleChest and CanAffectRemotely decide which
 * containers may be configured and edited from a distance. BeginRemoteEdit and EndRemoteEdit
 * bracket a remote edit by flagging the container's ZDO as in use. IsProtectedSlot tells callers
 * which player inventory cells belong to equipment or quick-slot rows that other mods add.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;

namespace SmartChest.Compat
{
    /// <summary>
    /// Détection et accès souple aux mods courants de l'écosystème.
    /// Toute interaction passe par la réflexion : absent = on ne fait rien.
    /// </summary>
    public static class ModCompat
    {
        // GUIDs connus
        public const string AedenEPI = "aedenthorn.ExtendedPlayerInventory";
        public const string ComfyQuickSlots = "com.bruce.valheim.comfyquickslots";
        public const string OdinsQoL = "com.odinplusqol.mod";
        public const string OdinsExtendedInventory = "odinplusqol.OdinsExtendedInventory";
        public const string RandyEquipmentQuickSlots = "randyknapp.mods.equipmentandquickslots";
        public const string AzuEPI = "Azumatt.AzuExtendedPlayerInventory";
        public const string BetterArchery = "ishid4.mods.betterarchery";
        public const string MultiUserChest = "com.maxsch.valheim.MultiUserChest";
        public const string DynamicStoragePiles = "com.maxsch.valheim.DynamicStoragePiles";
        public const string AzuAutoStore = "Azumatt.AzuAutoStore";
        public const string AdventureBackpacks = "vapok.mods.adventurebackpacks";
        public const string Backpacks = "org.bepinex.plugins.backpacks";
        public const string Jewelcrafting = "org.bepinex.plugins.jewelcrafting";
        public const string CurrencyPocket = "Azumatt.CurrencyPocket";
        public const string SmartContainers = "flueno.SmartContainers";
        public const string Auga = "randyknapp.mods.auga";

        public static bool Has(string guid)
        {
            // Every mod-specific check in this class gates on this, so reflection into a mod runs
            // only when its GUID is registered with the chainloader.
            return Chainloader.PluginInfos.ContainsKey(guid);
        }

        /// <summary>
        /// These caches are keyed by "assembly/class" and "assembly/class/field". A null result is
        /// stored too, so a missing type or field is searched for only once.
        /// </summary>
        private static readonly Dictionary<string, Type> _typeCache = new Dictionary<string, Type>();
        private static readonly Dictionary<string, FieldInfo> _fieldCache = new Dictionary<string, FieldInfo>();

        /// <summary>Type d'un mod chargé, recherché dans l'assembly de son GUID BepInEx.</summary>
        public static Type PluginType(string guid, string fullName)
        {
            // Any reflection error yields null instead of propagating to the caller.
            try
            {
                if (!Chainloader.PluginInfos.TryGetValue(guid, out PluginInfo info) || info.Instance == null)
                    return null;
                // Only the assembly holding the plugin's instance is searched, and the false
                // argument makes GetType return null rather than throw when the full name is
                // absent.
                return info.Instance.GetType().Assembly.GetType(fullName, false);
            }
            catch
            {
                return null;
            }
        }

        public static void LogDetected()
        {
            // Quick Stack Store's GUID lives in Plugin, which declares the dependency.
            var all = new[]
            {
                Plugin.QuickStackStoreGuid, AedenEPI, ComfyQuickSlots, OdinsQoL, OdinsExtendedInventory,
                RandyEquipmentQuickSlots, AzuEPI, BetterArchery,
                MultiUserChest, DynamicStoragePiles, AzuAutoStore, AdventureBackpacks, Backpacks, Jewelcrafting,
                CurrencyPocket, SmartContainers, Auga
            };
            // Where(Has) keeps only the loaded GUIDs. If none are loaded, the joined string is
            // empty and the message reports none instead.
            var found = string.Join(", ", all.Where(Has));
            Plugin.Log.LogInfo($"Mods compatibles détectés : {(found.Length > 0 ? found : "aucun")}");
            if (Has(Auga))
                Plugin.Log.LogWarning(
                    "Project Auga remplace l'interface de l'inventaire : les boutons de Smart Chest peuvent ne pas apparaître. La touche de rangement fonctionne quand même.");
        }

        /// <summary>Le conteneur peut-il porter une configuration Smart Chest ?</summary>
        public static bool IsEligibleChest(Container c)
        {
            // A container is rejected, in this order, if it has no valid network view, is a
            // tombstone, sits under a Player (a carried bag), is not part of a player-placed
            // piece, or is a restricted pile. Only a container that passes all five checks is
            // eligible.
            if (c == null || c.m_nview == null || !c.m_nview.IsValid()) return false;
            if (c.GetComponent<TombStone>() != null) return false;
            if (c.GetComponentInParent<Player>() != null) return false; // sacs portés par un joueur
            // When the container's own m_piece is unset, a Piece on a parent object is used
            // instead.
            Piece piece = c.m_piece != null ? c.m_piece : c.GetComponentInParent<Piece>();
            if (piece == null || !piece.IsPlacedByPlayer()) return false;
            if (IsRestrictedPile(c)) return false; // tas restreints de Dynamic Storage Piles
            return true;
        }

        /// <summary>
        /// Solo strict : pas d'hôte ouvert, pas de pairs.
        /// </summary>
        public static bool IsTrueSingleplayer()
        {
            // This is true only when the server is neither open nor public, the ZNet instance
            // exists, it is a non-dedicated server, and it has zero connected peers. A local host
            // with one joined peer therefore returns false.
            return !ZNet.m_openServer && !ZNet.m_publicServer
                && ZNet.instance != null
                && ZNet.instance.IsServer() && !ZNet.instance.IsDedicated()
                && ZNet.instance.GetConnectedPeers().Count == 0;
        }

        /// <summary>
        /// This ZDO key is written by SetInUse and read by IsInUse, so a reservation made by one
        /// client is visible to the others.
        /// </summary>
        private const string ZdoInUse = "InUse";

        /// <summary>
        /// Coffre réellement utilisé en ce moment ?
        /// </summary>
        public static bool IsInUse(Container c)
        {
            // Three sources are checked: the local in-use flag, the wagon's use state for cart
            // containers, and the shared ZDO value that other clients write.
            if (c.IsInUse()) return true;
            if (c.m_wagon != null && c.m_wagon.InUse()) return true;
            // On lit aussi la valeur InUse du ZDO, posée par d'autres clients.
            var zdo = c.m_nview.GetZDO();
            // A missing ZDO reads as not in use; otherwise only the exact value 1 counts as in
            // use.
            return zdo != null && zdo.GetInt(ZdoInUse, 0) == 1;
        }

        /// <summary>
        /// Le joueur peut-il modifier ce coffre à distance ?
        /// </summary>
        public static bool CanAffectRemotely(Container c, Player player)
        {
            // The container's own access check runs first. When m_checkGuardStone is set, the ward
            // check at the chest's position follows, without flashing the ward.
            if (!c.CheckAccess(player.GetPlayerID())) return false;
            if (c.m_checkGuardStone && !PrivateArea.CheckAccess(c.transform.position, 0f, flash: false, wardCheck: false))
                return false;
            // With the multi-user mod loaded, the method returns true right after the access
            // checks, so the ship and in-use tests are skipped.
            if (Has(MultiUserChest)) return true; // multi-usagers : accès partagé autorisé
            // A bord d'un bateau, CheckAccess ne vérifie que le propriétaire du
            // navire ; on exige alors un accès explicite.
            if (!IsTrueSingleplayer() && c.transform.root.GetComponentInChildren<Ship>() != null)
                return false;
            // Un coffre ouvert par un pair, ou encore dans son délai de réservation,
            // reste hors d'atteinte : pas de vol d'ouverture, pas de copie périmée.
            return !IsInUse(c);
        }

        /// <summary>Réserve le coffre à soi pour l'opération à distance (vu par le reste de l'équipe).</summary>
        // Avec MultiUserChest, on ne force ni propriété ni InUse.
        public static void BeginRemoteEdit(Container c)
        {
            // BeginRemoteEdit and EndRemoteEdit are meant to be called as a pair. With the
            // multi-user mod loaded, both return without doing anything, so the pair stays
            // balanced either way.
            if (Has(MultiUserChest))
                return;
            // Ownership of the network view is claimed before the in-use flag is published, so
            // this client holds the ZDO while it marks it.
            c.m_nview.ClaimOwnership();
            SetInUse(c, true);
        }

        public static void EndRemoteEdit(Container c)
        {
            if (Has(MultiUserChest))
                return;
            // Only the in-use flag is cleared; the ownership claimed in BeginRemoteEdit is kept.
            SetInUse(c, false);
        }

        private static void SetInUse(Container c, bool inUse)
        {
            // The local field is set even when the ZDO is missing, so the local IsInUse check
            // still reflects the edit.
            c.m_inUse = inUse;
            var zdo = c.m_nview.GetZDO();
            if (zdo == null) return;
            zdo.Set(ZdoInUse, inUse ? 1 : 0);
            // ForceSendZDO asks for the changed ZDO to be sent straight away, so peers see the
            // reservation while the edit runs.
            ZDOMan.instance.ForceSendZDO(ZNet.GetUID(), zdo.m_uid);
        }

        /// <summary>
        /// Dynamic Storage Piles restreint certains conteneurs (tas) : on les
        /// écarte. La méthode n'est cherchée que si le mod est chargé.
        /// </summary>
        public static bool IsRestrictedPile(Container c)
        {
            // Returns false when the mod is absent or an earlier lookup failed. A single failure
            // disables this check for the rest of the session.
            if (!Has(DynamicStoragePiles) || _restrictedLookupFailed) return false;
            try
            {
                // The method is resolved on the first call and then reused from
                // _isRestrictedContainer.
                if (_isRestrictedContainer == null)
                {
                    // The fully qualified type is tried first in the plugin's own assembly. If
                    // that fails, FindType searches by assembly name and short class name.
                    var t = PluginType(DynamicStoragePiles, "DynamicStoragePiles.RestrictContainers")
                            ?? FindType("DynamicStoragePiles", "RestrictContainers");
                    // Takes the first public static method named IsRestrictedContainer, matching
                    // the name while ignoring case and without checking its parameters.
                    _isRestrictedContainer = t?.GetMethods(BindingFlags.Public | BindingFlags.Static)
                        .FirstOrDefault(m => m.Name.Equals("IsRestrictedContainer", StringComparison.OrdinalIgnoreCase));
                    if (_isRestrictedContainer == null)
                    {
                        _restrictedLookupFailed = true;
                        return false;
                    }
                }
                var args = new object[] { c.m_name, null };
                // Only a boxed true counts as restricted. Any other return value, including null,
                // reads as not restricted.
                return _isRestrictedContainer.Invoke(null, args) is bool b && b;
            }
            catch (Exception e)
            {
                // Any invoke error marks the lookup as failed, so the warning is logged once and
                // later calls return false immediately.
                _restrictedLookupFailed = true;
                Plugin.Log.LogWarning($"Dynamic Storage Piles : détection impossible ({e.Message})");
                return false;
            }
        }

        private static MethodInfo _isRestrictedContainer;
        private static bool _restrictedLookupFailed;

        /// <summary>
        /// La case appartient-elle à une ligne d'équipement ou de raccourcis
        /// ajoutée par un mod ?
        /// </summary>
        public static bool IsProtectedSlot(Inventory inv, Vector2i pos)
        {
            int height = inv.GetHeight();
            int width = inv.GetWidth();
            // API de QuickStackStore : IsEquipOrQuickSlot(rows, cols, gridPos).
            // Une seule réflexion par chargement pour les rangements en rafale.
            if (!_qssLookupDone)
            {
                // The flag is set before the lookup, so an absent mod or a failed lookup is never
                // retried. A null method then sends every call to the fallback checks below.
                _qssLookupDone = true;
                if (Has(Plugin.QuickStackStoreGuid))
                {
                    var t = PluginType(Plugin.QuickStackStoreGuid, "QuickStackStore.CompatibilitySupport");
                    // AccessTools.Method matches only the exact (int, int, Vector2i) signature, so
                    // an overload with other parameters is not picked.
                    _qssIsEquipOrQuickSlot = t != null
                        ? AccessTools.Method(t, "IsEquipOrQuickSlot", new[] { typeof(int), typeof(int), typeof(Vector2i) })
                        : null;
                }
            }
            if (_qssIsEquipOrQuickSlot != null)
            {
                // Height is passed as the row count and width as the column count. If the call
                // throws, the exception is swallowed and the per-mod checks below decide instead.
                try { return (bool)_qssIsEquipOrQuickSlot.Invoke(null, new object[] { height, width, pos }); }
                catch { }
            }
            // The fallback checks run in order, and the first positive answer wins.
            if (IsAedenLikeSlot(height, pos)) return true;
            if (IsAzuEpiSlot(height, width, pos)) return true;
            if (IsComfySlot(pos)) return true;
            if (IsBetterArcherySlot(pos)) return true;
            return false;
        }

        /// <summary>
        /// This state ensures the QuickStackStore API is looked up only once. The method stays null
        /// when that mod is absent or the method is not found.
        /// </summary>
        private static bool _qssLookupDone;
        private static MethodInfo _qssIsEquipOrQuickSlot;

        private static bool IsAedenLikeSlot(int height, Vector2i pos)
        {
            // Only the bottom row can be protected here. For example, with height 5 only y 4
            // qualifies, and only if one of the three mods reports its equipment-row option as
            // enabled.
            if (pos.y != height - 1) return false;
            if (Has(AedenEPI) && BoolField("ExtendedPlayerInventory", "BepInExPlugin", "addEquipmentRow")) return true;
            if (Has(OdinsExtendedInventory) && BoolField("OdinsExtendedInventory", "OdinsExtendedInventoryPlugin", "addEquipmentRow")) return true;
            if (Has(OdinsQoL) && BoolField("OdinQOL", "QuickAccessBar", "AddEquipmentRow")) return true;
            return false;
        }

        /// <summary>
        /// Once _azuFailed is set, the check below returns false without any further reflection.
        /// </summary>
        private static bool _azuFailed;
        private static MethodInfo _azuGetAddedRows;

        // Azu EPI : nombre de lignes ajoutées via son API GetAddedRows, sinon
        // la seule ligne d'équipement si l'option AddEquipmentRow est active.
        private static bool IsAzuEpiSlot(int height, int width, Vector2i pos)
        {
            if (!Has(AzuEPI) || _azuFailed) return false;
            try
            {
                if (_azuGetAddedRows == null)
                {
                    var api = PluginType(AzuEPI, "AzuExtendedPlayerInventory.API");
                    _azuGetAddedRows = api != null
                        ? AccessTools.Method(api, "GetAddedRows", new[] { typeof(int) })
                        : null;
                }
                // The API result for this width is used when the API is available. Otherwise, an
                // enabled AddEquipmentRow option counts as one added row.
                int addedRows = _azuGetAddedRows != null
                    ? (int)_azuGetAddedRows.Invoke(null, new object[] { width })
                    : (ToggleField("AzuExtendedPlayerInventory", "AzuExtendedPlayerInventoryPlugin", "AddEquipmentRow") ? 1 : 0);
                // The added rows are the bottom ones. For example, with height 6 and 2 added rows,
                // y 4 and y 5 are protected; zero added rows protects nothing.
                return addedRows > 0 && pos.y >= height - addedRows;
            }
            catch
            {
                _azuFailed = true;
                // After an error the check disables itself, but this call still reports the bottom
                // row as protected. Later calls return false.
                return pos.y == height - 1;
            }
        }

        private static bool _comfyFailed;
        private static MethodInfo _comfyIsArmorSlot;

        // ComfyQuickSlots : on interroge IsArmorSlot sur la case et sur celle
        // située trois colonnes plus à gauche.
        private static bool IsComfySlot(Vector2i pos)
        {
            if (!Has(ComfyQuickSlots) || _comfyFailed) return false;
            try
            {
                if (_comfyIsArmorSlot == null)
                {
                    var t = FindType("ComfyQuickSlots", "QuickSlotsManager");
                    // Picks the first public static IsArmorSlot that takes one parameter, matching
                    // the name while ignoring case.
                    _comfyIsArmorSlot = t?.GetMethods(BindingFlags.Public | BindingFlags.Static)
                        .FirstOrDefault(m => m.Name.Equals("IsArmorSlot", StringComparison.OrdinalIgnoreCase)
                                             && m.GetParameters().Length == 1);
                    if (_comfyIsArmorSlot == null)
                    {
                        _comfyFailed = true;
                        return false;
                    }
                }
                // The method is called twice: once for the cell itself and once for the cell three
                // columns to its left. For example, (5,2) also checks (2,2), and a true from
                // either call protects the cell.
                return (bool)_comfyIsArmorSlot.Invoke(null, new object[] { pos })
                    || (bool)_comfyIsArmorSlot.Invoke(null, new object[] { new Vector2i(pos.x - 3, pos.y) });
            }
            catch
            {
                // Any error, including a return value that cannot be cast to bool, disables this
                // check for the session.
                _comfyFailed = true;
                return false;
            }
        }

        private static bool _baFailed;
        private static FieldInfo _baEnabled;
        private static FieldInfo _baRow;

        // Better Archery : si ConfigQuiverEnabled est actif, le carquois occupe
        // la ligne QuiverRowIndex et la ligne précédente.
        private static bool IsBetterArcherySlot(Vector2i pos)
        {
            if (!Has(BetterArchery) || _baFailed) return false;
            try
            {
                if (_baEnabled == null || _baRow == null)
                {
                    // Both fields come from StaticField, which only sees public static fields.
                    _baEnabled = StaticField("BetterArchery", "BetterArchery", "ConfigQuiverEnabled");
                    _baRow = StaticField("BetterArchery", "BetterArchery", "QuiverRowIndex");
                    if (_baEnabled == null || _baRow == null) { _baFailed = true; return false; }
                }
                // A missing or disabled config entry means no quiver row is protected.
                if (!(_baEnabled.GetValue(null) is BepInEx.Configuration.ConfigEntry<bool> enabled) || !enabled.Value)
                    return false;
                // A value that is not an int, or a row index of 0, disables the check.
                if (!(_baRow.GetValue(null) is int row) || row == 0)
                    return false;
                // Two rows are protected; for example, with row 3, both y 3 and y 2 are protected.
                return pos.y == row || pos.y == row - 1;
            }
            catch
            {
                _baFailed = true;
                return false;
            }
        }

        private static Type FindType(string assemblyName, string className)
        {
            var key = assemblyName + "/" + className;
            // Results are cached, including null when nothing matches, so the assembly scan runs
            // only once per key.
            if (_typeCache.TryGetValue(key, out var cached)) return cached;
            Type found = null;
            try
            {
                // Matches the assembly by its simple name, then takes the first class with that
                // short name in any namespace.
                var asm = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assemblyName);
                found = asm?.GetTypes().FirstOrDefault(t => t.IsClass && t.Name == className);
            }
            catch (Exception e)
            {
                // GetTypes can throw when some types in the assembly fail to load. In that case
                // the warning is logged and null is cached.
                Plugin.Log.LogWarning($"Lecture de {assemblyName} impossible : {e.Message}");
            }
            _typeCache[key] = found;
            return found;
        }

        private static FieldInfo StaticField(string assemblyName, string className, string fieldName)
        {
            var fullKey = assemblyName + "/" + className + "/" + fieldName;
            if (_fieldCache.TryGetValue(fullKey, out var cachedField)) return cachedField;
            var type = FindType(assemblyName, className);
            // Only public static fields are searched, and names are matched ignoring case. A null
            // result is cached as well.
            FieldInfo f = type?.GetFields(BindingFlags.Static | BindingFlags.Public).FirstOrDefault(x =>
               x.Name.Equals(fieldName, StringComparison.OrdinalIgnoreCase));
            _fieldCache[fullKey] = f;
            return f;
        }

        private static bool BoolField(string assemblyName, string className, string fieldName)
        {
            try
            {
                var f = StaticField(assemblyName, className, fieldName);
                // Only a ConfigEntry<bool> is read. A missing field, or a field of any other type,
                // gives false.
                if (f?.GetValue(null) is BepInEx.Configuration.ConfigEntry<bool> ce)
                    return ce.Value;
                return false;
            }
            catch
            {
                // An exception while reading counts as enabled, so the calling check treats the
                // row as protected.
                return true;
            }
        }

        /// <summary>Valeur d'une option de configuration BepInEx, booléenne ou numérique.</summary>
        private static bool ToggleField(string assemblyName, string className, string fieldName)
        {
            try
            {
                // Accepts a bool entry directly, or any other config entry whose boxed value
                // converts to a nonzero integer. For example, an int option set to 2 reads as on.
                var value = StaticField(assemblyName, className, fieldName)?.GetValue(null);
                if (value is BepInEx.Configuration.ConfigEntry<bool> typed)
                    return typed.Value;
                if (value is BepInEx.Configuration.ConfigEntryBase configured)
                    return Convert.ToInt32(configured.BoxedValue) != 0;
                return false;
            }
            catch
            {
                // As in BoolField, a read error counts as enabled.
                return true;
            }
        }
    }
}
