// Stand-in for the Unity engine: only the members the plugin calls, plus GameObject.AddComponent,
// which plays the engine adding a component and calling its Awake.
using System.Reflection;

namespace UnityEngine
{
    /// <summary>Stand-in for Unity's MonoBehaviour: a plain base class.</summary>
    public class MonoBehaviour
    {
    }

    /// <summary>Stand-in for Unity's GameObject.</summary>
    public sealed class GameObject
    {
        /// <summary>Creates the component and calls its Awake, as the engine does.</summary>
        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            var component = new T();
            typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(component, null);
            return component;
        }
    }

    /// <summary>Stand-in for Unity's Mathf.</summary>
    public static class Mathf
    {
        public static int Max(int a, int b) => a > b ? a : b;
    }

    /// <summary>Stand-in for Unity's Random, drawn from System.Random.</summary>
    public static class Random
    {
        private static readonly System.Random _source = new System.Random();

        /// <summary>A whole number from min up to max, max excluded.</summary>
        public static int Range(int min, int max) => _source.Next(min, max);
    }
}
