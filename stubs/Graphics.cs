// Stand-in for Rain World itself: graphics modules, the player's sprites, the room camera, the HUD and Jolly Co-op's colours, plain.
using System.Collections.Generic;
using System.Linq;
using RWCustom;
using UnityEngine;

/// <summary>
/// Empty in this stub; the game's palette carries the room's colours, such as its black and fog
/// colours.
/// </summary>
public struct RoomPalette { }

public abstract class GraphicsModule : IDrawable
{
    public PhysicalObject owner;
    protected GraphicsModule(PhysicalObject ow) { owner = ow; }
    public abstract void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam);
    public abstract void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos);
    public abstract void ApplyPalette(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, RoomPalette palette);
    public abstract void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner);
}

public class SlugcatHand : GenericBodyPart { public bool reachedSnapPosition; }

public class PlayerGraphics : GraphicsModule
{
    public static Color?[][] jollyColors;
    public Player player;
    public GenericBodyPart head = new();
    public SlugcatHand[] hands = { new(), new() };

    public PlayerGraphics(PhysicalObject ow) : base(ow) => On.PlayerGraphics._ctor.Chain((self, o) => self.player = o as Player)(this, ow);

    /// <summary>The 12 sprites: body, hips, tail mesh (vertex pairs, the tip last), head, legs, two arms, two hands on terrain, face and the mark.</summary>
    public override void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam) => On.PlayerGraphics._InitiateSprites.Chain((self, l, c) =>
    {
        var tail = Enumerable.Range(0, 13).Select(i => new TriangleMesh.Triangle(i, i + 1, i + 2)).ToArray();
        l.sprites = new FSprite[] { new("BodyA"), new("HipsA"), new TriangleMesh("Futile_White", tail, false), new("HeadA0"), new("LegsA0"), new("PlayerArm0"), new("PlayerArm0"),
            new("OnTopOfTerrainHand"), new("OnTopOfTerrainHand2"), new("FaceA0"), new("Futile_White"), new("Futile_White") };
        self.AddToContainer(l, c, null);
    })(this, sLeaser, rCam);

    /// <summary>Every sprite into the given container (Midground for null), the hands on terrain into Foreground.</summary>
    public override void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner) => On.PlayerGraphics._AddToContainer.Chain((self, l, c, n) =>
    {
        n ??= c.ReturnFContainer("Midground");
        for (int i = 0; i < l.sprites.Length; i++) (i == 7 || i == 8 ? c.ReturnFContainer("Foreground") : n).AddChild(l.sprites[i]);
    })(this, sLeaser, rCam, newContatiner);

    /// <summary>
    /// Sets no colour in this stub; the game's ApplyPalette colours the sprites from the room
    /// palette and the slugcat's colours.
    /// </summary>
    public override void ApplyPalette(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, RoomPalette palette) => On.PlayerGraphics._ApplyPalette.Chain((self, l, c, p) => { })(this, sLeaser, rCam, palette);

    /// <summary>Places the sprites on the body; each arm shows PlayerArm0 to 12 by how far its hand reaches, each hand on terrain shows while it grips.</summary>
    public override void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos) => On.PlayerGraphics._DrawSprites.Chain((self, l, c, t, cam) =>
    {
        Vector2 body = self.player.bodyChunks[0].pos - cam, hips = self.player.bodyChunks[1].pos - cam;
        l.sprites[0].x = body.x; l.sprites[0].y = body.y;
        l.sprites[1].x = hips.x; l.sprites[1].y = hips.y;
        l.sprites[3].x = l.sprites[9].x = self.head.pos.x - cam.x; l.sprites[3].y = l.sprites[9].y = self.head.pos.y - cam.y;
        var mesh = (TriangleMesh)l.sprites[2];
        for (int k = 0; k < 7; k++) { mesh.vertices[2 * k] = hips + new Vector2(6f - k * 0.8f, -4f - k * 3f); mesh.vertices[2 * k + 1] = hips + new Vector2(-6f + k * 0.8f, -4f - k * 3f); }
        mesh.vertices[14] = hips + new Vector2(0f, -26f);
        for (int i = 0; i < 2; i++)
        {
            Vector2 hand = self.hands[i].pos - cam;
            l.sprites[5 + i].element = Futile.atlasManager.GetElementWithName("PlayerArm" + Mathf.RoundToInt(Mathf.Clamp(Vector2.Distance(hand, body) / 2f, 0f, 12f)));
            l.sprites[5 + i].x = l.sprites[7 + i].x = hand.x; l.sprites[5 + i].y = l.sprites[7 + i].y = hand.y;
            l.sprites[7 + i].isVisible = self.hands[i].reachedSnapPosition;
        }
    })(this, sLeaser, rCam, timeStacker, camPos);

    public static Color JollyColor(int playerNumber, int bodyPartIndex) => jollyColors[playerNumber][bodyPartIndex] ?? Color.white;

    /// <summary>The story colours of a character: for a SlugBase character those of its file.</summary>
    public static List<string> DefaultBodyPartColorHex(SlugcatStats.Name slugcatID) =>
        SlugBase.SlugBaseCharacter.TryGet(slugcatID, out var c) ? c.CustomColors.Select(x => Custom.colorToHex(x.Story)).ToList() : new List<string> { "FFFFFF", "010101" };

    public static void PopulateJollyColorArray(SlugcatStats.Name reference) => On.PlayerGraphics._PopulateJollyColorArray.Chain(r =>
    {
        jollyColors = new Color?[4][];
        for (int i = 0; i < jollyColors.Length; i++)
        {
            if (Custom.rainWorld.options.jollyColorMode == Options.JollyColorMode.CUSTOM) LoadJollyColorsFromOptions(i);
            else jollyColors[i] = DefaultBodyPartColorHex(r).Select(h => (Color?)Custom.hexToColor(h)).ToArray();
        }
    })(reference);

    /// <summary>The colours the player chose, one slot per colour of its character.</summary>
    public static void LoadJollyColorsFromOptions(int playerNumber) => On.PlayerGraphics._LoadJollyColorsFromOptions.Chain(n =>
    {
        var opts = Custom.rainWorld.options.jollyPlayerOptionsArray[n];
        int slots = SlugBase.SlugBaseCharacter.TryGet(opts.playerClass ?? Custom.rainWorld.progression.PlayingAsSlugcat, out var c) ? c.CustomColors.Count : 3;
        jollyColors[n] = Enumerable.Range(0, slots).Select(i => (Color?)opts.customColors.ElementAtOrDefault(i)).ToArray();
    })(playerNumber);

    public static Color JollyUniqueColorMenu(SlugcatStats.Name slugName, SlugcatStats.Name reference, int playerNumber) => On.PlayerGraphics._JollyUniqueColorMenu.Chain((s, r, n) =>
        Custom.rainWorld.options.jollyColorMode == Options.JollyColorMode.DEFAULT ? Custom.hexToColor(DefaultBodyPartColorHex(s).ElementAtOrDefault(2) ?? "FFFFFF") : JollyColor(n, 2))(slugName, reference, playerNumber);
}

public class RoomCamera
{
    public class SpriteLeaser
    {
        public IDrawable drawableObject;
        public FSprite[] sprites;
        public SpriteLeaser(IDrawable obj, RoomCamera rCam) { drawableObject = obj; obj.InitiateSprites(this, rCam); obj.ApplyPalette(this, rCam, rCam.currentPalette); }
        public void Update(float timeStacker, RoomCamera rCam, Vector2 camPos) => drawableObject.DrawSprites(this, rCam, timeStacker, camPos);
        public void CleanSpritesAndRemove() { foreach (var s in sprites) s.RemoveFromContainer(); }
    }

    public RainWorldGame game;
    public int cameraNumber;
    public Room room;
    public Vector2 pos;
    public RoomPalette currentPalette;
    public HUD.HUD hud = new();
    public List<SpriteLeaser> spriteLeasers = new();
    readonly Dictionary<string, FContainer> SpriteLayers = new[] { "Background", "Midground", "Foreground", "HUD" }.ToDictionary(n => n, _ => new FContainer());

    public RoomCamera(RainWorldGame game, int cameraNumber) { this.game = game; this.cameraNumber = cameraNumber; }
    public FContainer ReturnFContainer(string layerName) => SpriteLayers[layerName];
    public void MoveCamera(Room newRoom)
    {
        foreach (var l in spriteLeasers) l.CleanSpritesAndRemove();
        spriteLeasers.Clear();
        room = newRoom;
        foreach (var o in newRoom.physicalObjects.SelectMany(l => l).Where(o => o.graphicsModule != null)) NewObjectInRoom(o.graphicsModule);
    }
    public void NewObjectInRoom(IDrawable obj) => spriteLeasers.Add(new SpriteLeaser(obj, this));
    public void ReplaceDrawable(IDrawable oldDrawable, IDrawable newDrawable)
    {
        foreach (var l in spriteLeasers.Where(l => l.drawableObject == oldDrawable).ToList()) { l.CleanSpritesAndRemove(); spriteLeasers.Remove(l); }
        NewObjectInRoom(newDrawable);
    }
    public void DrawUpdate(float timeStacker, float timeSpeed) { foreach (var l in spriteLeasers.ToList()) l.Update(timeStacker, this, pos); }
}

namespace HUD
{
    public class HUD { public TextPrompt textPrompt = new(); public KarmaMeter karmaMeter = new(); public global::DialogBox dialogBox = new(); public void Update() => dialogBox.Update(); }
    /// <summary>
    /// Keeps only the text here; the game queues a message object that also holds the wait, the
    /// duration and the darken and hide-HUD flags.
    /// </summary>
    public class TextPrompt { public List<string> messages = new(); public void AddMessage(string text, int wait, int time, bool darken, bool hideHud) => messages.Add(text); }
    /// <summary>
    /// UpdateGraphic does nothing here; in the game it redraws the meter's karma symbol.
    /// </summary>
    public class KarmaMeter { public int forceVisibleCounter; public float reinforceAnimation; public void UpdateGraphic() { } }
}

public struct HSLColor
{
    public float hue, saturation, lightness;
    public HSLColor(float hue, float saturation, float lightness) { this.hue = hue; this.saturation = saturation; this.lightness = lightness; }
    public Color rgb
    {
        get
        {
            if (saturation == 0f) return new Color(lightness, lightness, lightness);
            float q = lightness < 0.5f ? lightness * (1f + saturation) : lightness + saturation - lightness * saturation, p = 2f * lightness - q;
            float Channel(float t) { t = (t % 1f + 1f) % 1f; return t < 1f / 6f ? p + (q - p) * 6f * t : t < 0.5f ? q : t < 2f / 3f ? p + (q - p) * (2f / 3f - t) * 6f : p; }
            return new Color(Channel(hue + 1f / 3f), Channel(hue), Channel(hue - 1f / 3f));
        }
    }
}

namespace JollyCoop
{
    public static class JollyCustom
    {
        /// <summary>
        /// Writes nothing in this stub; Jolly Co-op's own Log writes the text to its log.
        /// </summary>
        public static void Log(string logText, bool throwException = false) { }
        public static HSLColor RGB2HSL(Color c)
        {
            float max = System.Math.Max(c.r, System.Math.Max(c.g, c.b)), min = System.Math.Min(c.r, System.Math.Min(c.g, c.b)), l = (max + min) / 2f, d = max - min;
            if (d == 0f) return new HSLColor(0f, 0f, l);
            float s = l > 0.5f ? d / (2f - max - min) : d / (max + min);
            float h = max == c.r ? (c.g - c.b) / d + (c.g < c.b ? 6f : 0f) : max == c.g ? (c.b - c.r) / d + 2f : (c.r - c.g) / d + 4f;
            return new HSLColor(h / 6f, s, l);
        }
        /// <summary>The colour of the opposite hue.</summary>
        public static Color GenerateComplementaryColor(Color c) { var hsl = RGB2HSL(c); hsl.hue = (hsl.hue + 0.5f) % 1f; return hsl.rgb; }
        /// <summary>The inverse colour, its lightness kept between 0.2 and 0.8.</summary>
        public static Color GenerateClippedInverseColor(Color c) { var hsl = RGB2HSL(new Color(1f - c.r, 1f - c.g, 1f - c.b)); hsl.lightness = Mathf.Clamp(hsl.lightness, 0.2f, 0.8f); return hsl.rgb; }
    }
}

namespace JollyCoop.JollyMenu
{
    public class JollyPlayerOptions
    {
        public int playerNumber;
        public SlugcatStats.Name playerClass;
        public List<Color> customColors = new();
        public JollyPlayerOptions(int playerNumber) { this.playerNumber = playerNumber; }
    }
}
