// Stand-in for the BepInEx mod loader's plugin types. The loader itself is played by the host,
// which finds a plugin by its attribute and calls its OnEnable.
using System;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin(string GUID, string Name, string Version) : Attribute
    {
        public string GUID { get; } = GUID;
        public string Name { get; } = Name;
        public string Version { get; } = Version;
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; } = new();
    }

    public class ManualLogSource
    {
        public void LogError(object data) => Console.Error.WriteLine("[Error] " + data);
    }
}
