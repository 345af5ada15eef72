/*
 * Stand-in for the game's dungeon generator: it builds nothing and only keeps the flow that it
 * was asked to generate, so a caller can read what was built.
 */
using System.Runtime.CompilerServices;

namespace DunGen.Graph
{
    public class DungeonFlow : UnityEngine.ScriptableObject
    {
    }
}

namespace DunGen
{
    public class DungeonGenerator
    {
        public Graph.DungeonFlow DungeonFlow;

        public Graph.DungeonFlow GeneratedFlow { get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Generate()
        {
            GeneratedFlow = DungeonFlow;
        }
    }

    public class RuntimeDungeon : UnityEngine.MonoBehaviour
    {
        public DungeonGenerator Generator = new DungeonGenerator();
    }
}
