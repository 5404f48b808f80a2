using System.IO;
using BepInEx;
using BepInEx.Logging;
using UnityEngine;

namespace Frosted;

/// <summary>
/// The mod's start: BepInEx creates it and Unity enables it; the resources load at the game's mods-init.
/// </summary>
[BepInPlugin("frosted", "Frosted", "1.0.0")]
public class Plugin : BaseUnityPlugin
{
    public static ManualLogSource FLogger;
    public static bool givingScarf;
    public static Texture2D TailTexture;

    /// <summary>
    /// One row of six colour slots per player, as many rows as PopulateJollyColorArray makes.
    /// </summary>
    public static Color?[][] jollyColors = NewJollyColors();

    private static Color?[][] NewJollyColors() {
        var rows = new Color?[16][];
        for (int i = 0; i < rows.Length; i++) rows[i] = new Color?[6];
        return rows;
    }

    private void OnEnable() {
        FLogger = Logger;
        Enums.RegisterValues();
        Hooks.ApplyHooks();
        On.RainWorld.OnModsInit += Extras.WrapInit(LoadResources);
    }

    private static void LoadResources(RainWorld rainWorld) {
        Futile.atlasManager.LoadAtlas("atlases/bestowed");
        TailTexture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
        TailTexture.LoadImage(File.ReadAllBytes(AssetManager.ResolveFilePath("textures/bestowedtail.png")));
    }

    /// <summary>
    /// Every pixel whose alpha equals the given value takes the colour; apply uploads the texture.
    /// </summary>
    public static void MapTextureColor(Texture2D texture, int alpha, Color32 to, bool apply = true) {
        Color32[] pixels = texture.GetPixels32();
        for (int i = 0; i < pixels.Length; i++) {
            if (pixels[i].a == alpha) pixels[i] = to;
        }
        texture.SetPixels32(pixels);
        if (apply) texture.Apply(false);
    }
}
