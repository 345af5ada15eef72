/*
 * Stand-in for the Unity engine and its Netcode package, which can't be had here: only the members
 * that the plug-in, the example and the tests use, as plain C# objects.
 */
namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }
    }

    public class ScriptableObject : Object
    {
    }

    public class MonoBehaviour : Object
    {
    }
}

namespace Unity.Netcode
{
    public class NetworkManager : UnityEngine.MonoBehaviour
    {
        public static NetworkManager Singleton { get; set; }

        public bool IsHost { get; set; }
    }
}
