using System.Reflection;
using BepInEx;

/// <summary>
/// The host's part and no more: BepInEx finds the plug-in in Frosted.dll and creates it, Unity
/// enables it, and the game's asset lookup is pointed at the mod folder.
/// </summary>
public static class Host
{
    public static string ModFolder()
    {
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            if (File.Exists(Path.Combine(dir.FullName, "mod", "modinfo.json"))) return Path.Combine(dir.FullName, "mod");
        throw new DirectoryNotFoundException("mod/ not found above " + AppContext.BaseDirectory);
    }

    public static BaseUnityPlugin LoadPlugin()
    {
        Type type = Assembly.Load("Frosted").GetTypes().Single(t => t.GetCustomAttribute<BepInPlugin>() != null);
        var plugin = (BaseUnityPlugin)Activator.CreateInstance(type)!;
        type.GetMethod("OnEnable", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(plugin, null);
        ModManager.ActiveMods.Add(new ModManager.Mod { id = "frosted", name = "Frosted", path = ModFolder() });
        return plugin;
    }
}
