// Does the host's part that the game and its mod loader do: sets up a hosted round on the
// stand-ins in stubs/, loads the plug-in as the loader does and plays one round.
using System.Reflection;
using DunGen;
using DunGen.Graph;
using ForceMansion;
using LethalConfig;
using Unity.Netcode;

const int Seed = 7;

// The option is recognised only as the first two arguments. The comma-separated names become the
// layout table, and each name's position is its index.
var rest = new List<string>(args);
string[] flows = { "Level1Flow", "Level2Flow", "Level3Flow" };
if (rest.Count >= 2 && rest[0] == "--flows")
{
    flows = rest[1].Split(',');
    rest.RemoveRange(0, 2);
}

// Without a moon name the program prints usage and exits with code 1.
if (rest.Count == 0)
{
    Console.WriteLine("usage: dotnet run --project example -- [--flows Name0,Name1,...] MOON [id:rarity ...]");
    return 1;
}

var moon = new SelectableLevel { PlanetName = rest[0] };
// Each further argument is "id:rarity"; for example, "1:10" gives id 1 with rarity 10. A malformed
// pair throws. With only a moon name the list stays null.
if (rest.Count > 1)
    moon.dungeonFlowTypes = rest.Skip(1)
        .Select(pair => pair.Split(':'))
        .Select(pair => new IntWithRarity(int.Parse(pair[0]), int.Parse(pair[1]), null))
        .ToArray();

NetworkManager.Singleton = new NetworkManager { IsHost = true };
var round = new RoundManager
{
    dungeonFlowTypes = flows.Select(name => new IndoorMapType { dungeonFlow = new DungeonFlow { name = name } }).ToArray(),
    dungeonGenerator = new RuntimeDungeon(),
    currentLevel = moon
};
RoundManager.Instance = round;

var plugin = new Plugin();
// Awake is non-public, so it is invoked by reflection as the loader would. It runs before the
// round so that what it sets up is in place when the round is played.
typeof(Plugin).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(plugin, null);

// The stub round uses only the seed; the level and mold arguments are ignored.
round.GenerateNewLevelClientRpc(Seed, 0, 0, 0, Array.Empty<int>());

string interiors = moon.dungeonFlowTypes == null
    ? "none"
    : string.Join(" ", moon.dungeonFlowTypes.Select(item => $"{item.id}:{item.rarity}"));
Console.WriteLine($"currentDungeonType = {round.currentDungeonType}");
Console.WriteLine($"interiors = {interiors}");
// If the generator never ran, GeneratedFlow is null and "null" is printed.
Console.WriteLine($"generated flow = {round.dungeonGenerator.Generator.GeneratedFlow?.name ?? "null"}");
foreach (var item in LethalConfigManager.Items)
    Console.WriteLine($"settings menu: [{item.Entry.Section}] {item.Entry.Key} = {item.Entry.Value}");
return 0;
