/*
 * Loads the settings, then hooks five points in level loading and dungeon generation so that each
 * hook rewrites the round's interior choice to the mansion layout. Every hook funnels into
 * EnforceMansion. It finds the mansion entry in the game's layout table once and caches its index
 * and flow in static fields shared by all hooks. It then sets the current dungeon type, narrows
 * the moon's weighted interior list to that entry and points the generator at the mansion flow.
 */
using BepInEx;
using BepInEx.Logging;
using DunGen.Graph;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Unity.Netcode;
using UnityEngine;

namespace ForceMansion
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInDependency("ainavt.lc.lethalconfig", BepInDependency.DependencyFlags.SoftDependency)]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginGuid    = "com.custom.forcemansion";
        public const string PluginName    = "ForceMansion";
        public const string PluginVersion = "2.2.1";

        /// <summary>
        /// One Harmony instance, keyed by the plugin GUID, applies all the patches made here.
        /// </summary>
        private readonly Harmony _harmony = new Harmony(PluginGuid);
        internal static ManualLogSource Log { get; private set; }

        /// <summary>
        /// Log is assigned before patching because TryPatch and the patch methods write through it.
        /// Settings are bound before any patch can run, since the patches read their Value.
        /// </summary>
        private void Awake()
        {
            Log = Logger;
            MansionConfig.Init(Config);
            ApplyManualPatches();
            Log.LogInfo($"{PluginName} v{PluginVersion} loaded.");
        }

        /// <summary>
        /// Each target is looked up by its exact parameter list. A mismatched signature yields
        /// null, which TryPatch only warns about, and the remaining patches are still applied.
        /// </summary>
        private void ApplyManualPatches()
        {
            Type rmType = typeof(RoundManager);

            TryPatch(
                AccessTools.Method(rmType, "GenerateNewLevelClientRpc", new[]
                {
                    typeof(int),
                    typeof(int),
                    typeof(int),
                    typeof(int),
                    typeof(int[])
                }),
                prefix: new HarmonyMethod(typeof(MansionPatches), nameof(MansionPatches.BeforeGenerateNewLevelClientRpc)),
                postfix: null,
                label: "RoundManager.GenerateNewLevelClientRpc(int, int, int, int, int[])");

            TryPatch(
                AccessTools.Method(rmType, "LoadNewLevel", new[] { typeof(int), typeof(SelectableLevel) }),
                prefix: null,
                postfix: new HarmonyMethod(typeof(MansionPatches), nameof(MansionPatches.AfterLoadNewLevel)),
                label: "RoundManager.LoadNewLevel(int, SelectableLevel)");

            TryPatch(
                AccessTools.Method(rmType, "LoadNewLevelWait", new[] { typeof(int) }),
                prefix: new HarmonyMethod(typeof(MansionPatches), nameof(MansionPatches.BeforeLoadNewLevelWait)),
                postfix: null,
                label: "RoundManager.LoadNewLevelWait(int)");

            TryPatch(
                AccessTools.Method(rmType, "GenerateNewFloor", Type.EmptyTypes),
                prefix: new HarmonyMethod(typeof(MansionPatches), nameof(MansionPatches.BeforeGenerateNewFloor)),
                postfix: new HarmonyMethod(typeof(MansionPatches), nameof(MansionPatches.AfterGenerateNewFloor)),
                label: "RoundManager.GenerateNewFloor()");

            TryPatch(
                AccessTools.Method(typeof(DunGen.DungeonGenerator), "Generate", Type.EmptyTypes),
                prefix: new HarmonyMethod(typeof(MansionPatches), nameof(MansionPatches.BeforeDungeonGeneratorGenerate)),
                postfix: null,
                label: "DunGen.DungeonGenerator.Generate()");
        }

        /// <summary>
        /// Failures are caught per target and logged, so one broken hook does not stop later
        /// patches or plugin loading.
        /// </summary>
        private void TryPatch(MethodBase target, HarmonyMethod prefix, HarmonyMethod postfix, string label)
        {
            if (target == null)
            {
                Log.LogWarning($"[MansionsOnly] Target method not found: {label}");
                return;
            }

            try
            {
                _harmony.Patch(target, prefix: prefix, postfix: postfix);
                Log.LogInfo($"[MansionsOnly] Patched {label}");
            }
            catch (Exception ex)
            {
                Log.LogError($"[MansionsOnly] Failed patching {label}: {ex}");
            }
        }
    }

    internal static class MansionPatches
    {
        /// <summary>
        /// Filled by ResolveMansion on its first successful match and never cleared. An index of -1
        /// means no match yet, so the lookup is retried on every call until one is found.
        /// </summary>
        private static DungeonFlow _cachedMansionFlow;
        private static int _cachedMansionIndex = -1;
        /// <summary>
        /// Ensures the layout table is logged only once, even while the lookup keeps failing.
        /// </summary>
        private static bool _dumpedMapTypes;

        internal static void BeforeGenerateNewLevelClientRpc(RoundManager __instance)
        {
            EnforceMansion(__instance, "ClientRpcPrefix");
        }

        internal static void AfterLoadNewLevel(RoundManager __instance)
        {
            EnforceMansion(__instance, "LoadNewLevelPostfix");
        }

        internal static void BeforeLoadNewLevelWait(RoundManager __instance)
        {
            EnforceMansion(__instance, "LoadNewLevelWaitPrefix");
        }

        internal static void BeforeGenerateNewFloor(RoundManager __instance)
        {
            EnforceMansion(__instance, "GenerateNewFloorPrefix");
        }

        internal static void AfterGenerateNewFloor(RoundManager __instance)
        {
            EnforceMansion(__instance, "GenerateNewFloorPostfix");
        }

        /// <summary>
        /// Uses the RoundManager singleton rather than the patched object. After enforcing, it
        /// assigns the cached flow to the generator actually being run, not only to
        /// rm.dungeonGenerator.Generator.
        /// </summary>
        internal static void BeforeDungeonGeneratorGenerate(DunGen.DungeonGenerator __instance)
        {
            RoundManager rm = RoundManager.Instance;
            if (rm == null) return;

            EnforceMansion(rm, "DungeonGenerator.Generate");

            if (_cachedMansionFlow != null && ShouldForceOnCurrentLevel(rm, _cachedMansionIndex))
                __instance.DungeonFlow = _cachedMansionFlow;
        }

        /// <summary>
        /// Repeats EnforceMansion's gate: the feature is enabled, a level is loaded, an index was
        /// found, and either override is on or the moon already lists that index.
        /// </summary>
        private static bool ShouldForceOnCurrentLevel(RoundManager rm, int mansionIndex)
        {
            if (!MansionConfig.Enabled.Value) return false;
            if (rm == null || rm.currentLevel == null || mansionIndex < 0) return false;

            return MansionConfig.OverrideCustomMoons.Value || LevelHasMansionId(rm, mansionIndex);
        }

        private static void EnforceMansion(RoundManager rm, string stage)
        {
            if (!MansionConfig.Enabled.Value) return;
            if (rm == null || rm.currentLevel == null) return;

            ResolveMansion(rm, out int mansionIndex, out DungeonFlow mansionFlow);

            if (mansionIndex < 0)
            {
                Plugin.Log.LogWarning("[MansionsOnly] Could not find Level2Flow/Mansion in RoundManager.dungeonFlowTypes.");
                return;
            }

            // With override off, moons that don't already list the mansion index are left
            // unchanged.
            if (!MansionConfig.OverrideCustomMoons.Value && !LevelHasMansionId(rm, mansionIndex))
                return;

            rm.currentDungeonType = mansionIndex;

            // If the level has no interior list, only the dungeon type and the generator flow are
            // changed.
            if (rm.currentLevel.dungeonFlowTypes != null)
            {
                // Keeps only entries whose id equals the mansion index and raises their rarity to
                // 1000, so the weighted pick can only land on the mansion. Example: with index 4,
                // entries {0:50, 4:10, 2:30} become {4:1000}.
                var filtered = new List<IntWithRarity>();
                for (int i = 0; i < rm.currentLevel.dungeonFlowTypes.Length; i++)
                {
                    IntWithRarity item = rm.currentLevel.dungeonFlowTypes[i];
                    if (item == null || item.id != mansionIndex) continue;
                    item.rarity = 1000;
                    filtered.Add(item);
                }

                // When no entry matched, a new one with rarity 1000 is added under override, so
                // the list still ends up holding a single mansion entry.
                if (filtered.Count == 0 && MansionConfig.OverrideCustomMoons.Value)
                    filtered.Add(new IntWithRarity(mansionIndex, 1000, null));

                if (filtered.Count > 0)
                    rm.currentLevel.dungeonFlowTypes = filtered.ToArray();
            }

            // Set only when a flow was resolved and the generator chain exists; otherwise only the
            // index and the weighted list steer the choice.
            if (mansionFlow != null && rm.dungeonGenerator != null && rm.dungeonGenerator.Generator != null)
                rm.dungeonGenerator.Generator.DungeonFlow = mansionFlow;

            // The host flag is only logged and does not affect what is enforced.
            bool isHost = NetworkManager.Singleton != null && NetworkManager.Singleton.IsHost;
            string flowName = mansionFlow != null ? mansionFlow.name : "null";

            Plugin.Log.LogInfo($"[MansionsOnly:{stage}] IsHost={isHost} | " +
                               $"Moon={rm.currentLevel.PlanetName} | " +
                               $"currentDungeonType={rm.currentDungeonType} | Flow={flowName}");
        }

        /// <summary>
        /// Returns false when the list is missing. With override off, that makes EnforceMansion
        /// skip the level.
        /// </summary>
        private static bool LevelHasMansionId(RoundManager rm, int mansionIndex)
        {
            if (rm.currentLevel?.dungeonFlowTypes == null) return false;

            foreach (IntWithRarity item in rm.currentLevel.dungeonFlowTypes)
                if (item != null && item.id == mansionIndex)
                    return true;

            return false;
        }

        /// <summary>
        /// Returns the cached values once an index has been found. Otherwise it scans the game's
        /// layout table and caches the first flow whose name contains Level2Flow or Mansion,
        /// ignoring case. With no match, index stays -1 and flow stays null.
        /// </summary>
        private static void ResolveMansion(RoundManager rm, out int index, out DungeonFlow flow)
        {
            index = _cachedMansionIndex;
            flow = _cachedMansionFlow;
            if (index >= 0) return;

            IndoorMapType[] maps = rm.dungeonFlowTypes;
            if (maps == null || maps.Length == 0) return;

            // Logs every entry as an index:name pair, with null for a missing entry or flow, to
            // help diagnose a failed match.
            if (!_dumpedMapTypes)
            {
                _dumpedMapTypes = true;
                var names = new List<string>();
                for (int i = 0; i < maps.Length; i++)
                    names.Add($"{i}:{maps[i]?.dungeonFlow?.name ?? "null"}");
                Plugin.Log.LogInfo("[MansionsOnly] dungeonFlowTypes table -> " + string.Join(", ", names));
            }

            for (int i = 0; i < maps.Length; i++)
            {
                DungeonFlow df = maps[i]?.dungeonFlow;
                if (df == null || string.IsNullOrEmpty(df.name)) continue;
                // The first match wins, so if several flow names contain either substring, the
                // lowest index is used.
                if (df.name.IndexOf("Level2Flow", StringComparison.OrdinalIgnoreCase) < 0
                 && df.name.IndexOf("Mansion", StringComparison.OrdinalIgnoreCase) < 0)
                    continue;

                _cachedMansionIndex = i;
                _cachedMansionFlow = df;
                index = i;
                flow = df;
                return;
            }
        }
    }
}
