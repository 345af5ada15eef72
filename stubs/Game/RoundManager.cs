/*
 * Stand-in for the game's round loading: one call to GenerateNewLevelClientRpc plays a round the
 * plain way, down to the seeded weighted pick of the interior and the dungeon generation. The
 * game's own networking, coroutines and level content are left out.
 */
using System.Runtime.CompilerServices;
using DunGen;
using DunGen.Graph;

public class IntWithRarity
{
    public int id;
    public int rarity;

    public IntWithRarity(int id, int rarity, object unused)
    {
        this.id = id;
        this.rarity = rarity;
    }
}

public class IndoorMapType
{
    public DungeonFlow dungeonFlow;
}

public class SelectableLevel : UnityEngine.ScriptableObject
{
    public string PlanetName;
    public IntWithRarity[] dungeonFlowTypes;
}

public class RoundManager : UnityEngine.MonoBehaviour
{
    public static RoundManager Instance { get; set; }

    public SelectableLevel currentLevel;
    public int currentDungeonType;
    public IndoorMapType[] dungeonFlowTypes;
    public RuntimeDungeon dungeonGenerator;

    private System.Random _levelRandom = new System.Random();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GenerateNewLevelClientRpc(int randomSeed, int levelID, int moldIterations, int moldStartPosition, int[] syncDestroyedMolds)
    {
        LoadNewLevel(randomSeed, currentLevel);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LoadNewLevel(int randomSeed, SelectableLevel newLevel)
    {
        currentLevel = newLevel;
        _levelRandom = new System.Random(randomSeed);
        LoadNewLevelWait(randomSeed);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void LoadNewLevelWait(int randomSeed)
    {
        GenerateNewFloor();
    }

    /// <summary>
    /// Picks the interior by a weighted random pick on the moon's rarities, then generates the
    /// layout table's flow at that index.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GenerateNewFloor()
    {
        IntWithRarity[] interiors = currentLevel.dungeonFlowTypes;
        if (interiors != null && interiors.Length > 0)
        {
            int total = 0;
            foreach (IntWithRarity item in interiors)
                total += item.rarity;

            int roll = _levelRandom.Next(total);
            foreach (IntWithRarity item in interiors)
            {
                roll -= item.rarity;
                if (roll >= 0) continue;
                currentDungeonType = item.id;
                break;
            }
        }

        dungeonGenerator.Generator.DungeonFlow = dungeonFlowTypes[currentDungeonType].dungeonFlow;
        dungeonGenerator.Generator.Generate();
    }
}
