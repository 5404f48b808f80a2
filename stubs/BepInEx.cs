// Stand-in for BepInEx, the plug-in loader: the plug-in attribute, its base class and its logger.
using System;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID, Name, Version;
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// Named after the class here; BepInEx uses the plug-in Name from BepInPlugin.
        /// </summary>
        protected BaseUnityPlugin() { Logger = new Logging.ManualLogSource(GetType().Name); }
        protected Logging.ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName;
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        public void LogError(object data) => Console.Error.WriteLine($"[Error  :{SourceName}] {data}");
    }
}
