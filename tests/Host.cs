// Loads the plug-in once per run as the example does, and plays rounds on the stand-ins.
using System.Reflection;
using System.Text;
using DunGen;
using DunGen.Graph;
using ForceMansion;
using Unity.Netcode;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ForceMansion.Tests
{
    internal static class Host
    {
        internal const string CfgPath = "BepInEx/config/com.custom.forcemansion.cfg";
        internal static readonly StringBuilder Log = new StringBuilder();
        internal static string LoadLog;

        static Host()
        {
            if (File.Exists(CfgPath)) File.Delete(CfgPath);
            Console.SetOut(new StringWriter(Log));
            NetworkManager.Singleton = new NetworkManager { IsHost = true };
            typeof(Plugin).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(new Plugin(), null);
            LoadLog = Log.ToString();
        }

        /// <summary>
        /// Sets both settings and forgets the plug-in's cached mansion, so each test starts alike.
        /// </summary>
        internal static void Reset(bool enabled = true, bool overrideCustomMoons = true)
        {
            MansionConfig.Enabled.Value = enabled;
            MansionConfig.OverrideCustomMoons.Value = overrideCustomMoons;
            Type patches = typeof(Plugin).Assembly.GetType("ForceMansion.MansionPatches");
            patches.GetField("_cachedMansionIndex", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, -1);
            patches.GetField("_cachedMansionFlow", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            patches.GetField("_dumpedMapTypes", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
            Log.Clear();
        }

        /// <summary>
        /// Makes the round's host with the flows as its layout table; interiors as "id:rarity"
        /// give the moon's list, and none leaves it without one.
        /// </summary>
        internal static RoundManager Setup(string flows, params string[] interiors)
        {
            var moon = new SelectableLevel { PlanetName = "Moon" };
            if (interiors.Length > 0)
                moon.dungeonFlowTypes = interiors.Select(p => p.Split(':'))
                    .Select(p => new IntWithRarity(int.Parse(p[0]), int.Parse(p[1]), null)).ToArray();
            RoundManager.Instance = new RoundManager
            {
                dungeonFlowTypes = flows.Split(',').Select(n => new IndoorMapType { dungeonFlow = new DungeonFlow { name = n } }).ToArray(),
                dungeonGenerator = new RuntimeDungeon(),
                currentLevel = moon
            };
            return RoundManager.Instance;
        }

        /// <summary>
        /// Plays one round with seed 7, on which the plain pick on 0:50 1:10 2:30 lands on 0.
        /// </summary>
        internal static RoundManager Play(string flows, params string[] interiors)
        {
            RoundManager round = Setup(flows, interiors);
            round.GenerateNewLevelClientRpc(7, 0, 0, 0, new int[0]);
            return round;
        }

        internal static string Interiors(RoundManager round) =>
            round.currentLevel.dungeonFlowTypes == null ? "none"
                : string.Join(" ", round.currentLevel.dungeonFlowTypes.Select(i => $"{i.id}:{i.rarity}"));

        internal static string Generated(RoundManager round) => round.dungeonGenerator.Generator.GeneratedFlow.name;
    }
}
