// Stand-in for Rain World itself (with More Slugcats and Jolly Co-op): the game, its sessions, saves, mods and helpers, plain.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RWCustom;
using UnityEngine;

public class ExtEnum<T> where T : ExtEnum<T>
{
    public static readonly List<string> values = new();
    public readonly string value;
    public ExtEnum(string value, bool register = false) { this.value = value; if (register && !values.Contains(value)) values.Add(value); }
    public override bool Equals(object obj) => obj is ExtEnum<T> e && e.GetType() == GetType() && e.value == value;
    public override int GetHashCode() => value.GetHashCode();
    public override string ToString() => value;
    public static bool operator ==(ExtEnum<T> a, ExtEnum<T> b) => a is null ? b is null : a.Equals(b);
    public static bool operator !=(ExtEnum<T> a, ExtEnum<T> b) => !(a == b);
}

public class SoundID : ExtEnum<SoundID>
{
    public SoundID(string value, bool register = false) : base(value, register) { }
    public static readonly SoundID Slugcat_Regurgitate_Item = new("Slugcat_Regurgitate_Item", true), Rock_Hit_Creature = new("Rock_Hit_Creature", true), SS_AI_Give_The_Mark_Boom = new("SS_AI_Give_The_Mark_Boom", true);
}

public class SlugcatStats
{
    public class Name : ExtEnum<Name>
    {
        public Name(string value, bool register = false) : base(value, register) { }
        public static readonly Name White = new("White", true);
    }
    public Name name;
    public SlugcatStats(Name slugcat) { name = slugcat; }
}

public class GhostWorldPresence
{
    public class GhostID : ExtEnum<GhostID> { public GhostID(string value, bool register = false) : base(value, register) { } }
}

public static class ModManager
{
    public class Mod { public string id, name, path; }
    /// <summary>
    /// Both are fixed at true here; in the game they tell whether the More Slugcats and Remix mods
    /// are enabled.
    /// </summary>
    public static bool MSC = true, MMF = true;
    public static List<Mod> ActiveMods = new();
}

public static class AssetManager
{
    /// <summary>The path of a game file: the last active mod that holds it wins.</summary>
    public static string ResolveFilePath(string path)
    {
        path = path.Replace('\\', '/').TrimStart('/');
        return ModManager.ActiveMods.Select(m => Path.Combine(m.path, path)).LastOrDefault(File.Exists) ?? Path.Combine("StreamingAssets", path);
    }
}

public class Configurable<T> { public T Value; public Configurable(T value) { Value = value; } }

/// <summary>
/// Returns the text unchanged here; the game's translator looks it up for the language chosen in
/// the options.
/// </summary>
public class InGameTranslator { public string Translate(string s) => s; }

public class Options
{
    public class JollyColorMode : ExtEnum<JollyColorMode>
    {
        public JollyColorMode(string value, bool register = false) : base(value, register) { }
        public static readonly JollyColorMode DEFAULT = new("DEFAULT", true), AUTO = new("AUTO", true), CUSTOM = new("CUSTOM", true);
    }
    public JollyColorMode jollyColorMode = JollyColorMode.DEFAULT;
    public JollyCoop.JollyMenu.JollyPlayerOptions[] jollyPlayerOptionsArray = Enumerable.Range(0, 16).Select(i => new JollyCoop.JollyMenu.JollyPlayerOptions(i)).ToArray();
    public int JollyPlayerCount = 1;
}

public class RainWorld : MonoBehaviour
{
    public Options options = new();
    public InGameTranslator inGameTranslator = new();
    public PlayerProgression progression;
    public ProcessManager processManager;
    public bool ExpeditionMode;
    public RainWorld() { Custom.rainWorld = this; progression = new PlayerProgression(); processManager = new ProcessManager(this); }
    /// <summary>The mods' init: SlugBase reads its characters, then the hooks added here run.</summary>
    public void OnModsInit() => On.RainWorld._OnModsInit.Chain(self => SlugBase.SlugBaseCharacter.LoadAll())(this);
}

public class ProcessManager { public RainWorld rainWorld; public ProcessManager(RainWorld rainWorld) { this.rainWorld = rainWorld; } }

public class PlayerProgression
{
    public SlugcatStats.Name PlayingAsSlugcat = SlugcatStats.Name.White;
    /// <summary>How often the death-persistent data was written (the game writes it to disk).</summary>
    public int deathPersistentSaves;
    public void SaveDeathPersistentDataOfCurrentState(bool saveAsIfPlayerDied, bool saveAsIfPlayerQuit) => deathPersistentSaves++;
}

public class DeathPersistentSaveData
{
    public int karmaCap = 4;
    public bool theMark;
    public Dictionary<GhostWorldPresence.GhostID, int> ghostsTalkedTo = new();
}

public class MiscWorldSaveData { public int SSaiConversationsHad; public bool smPearlTagged; }

public class SaveState
{
    public SlugcatStats.Name saveStateNumber;
    public int cycleNumber;
    public DeathPersistentSaveData deathPersistentSaveData = new();
    public MiscWorldSaveData miscWorldSaveData = new();
    public SaveState(SlugcatStats.Name saveStateNumber) { this.saveStateNumber = saveStateNumber; }
    /// <summary>The karma cap steps 4 to 6, then one by one up to 9.</summary>
    public void IncreaseKarmaCapOneStep() => deathPersistentSaveData.karmaCap = deathPersistentSaveData.karmaCap == 4 ? 6 : Math.Min(9, deathPersistentSaveData.karmaCap + 1);
}

public abstract class GameSession { public RainWorldGame game; protected GameSession(RainWorldGame game) { this.game = game; } }

public class StoryGameSession : GameSession
{
    public SaveState saveState;
    public int cyclesEndTimeAppended;
    public SlugcatStats.Name saveStateNumber => saveState.saveStateNumber;
    public StoryGameSession(SlugcatStats.Name saveStateNumber, RainWorldGame game) : base(game) { saveState = new SaveState(saveStateNumber); }
    public void AppendTimeOnCycleEnd(bool deathOrGhost) => cyclesEndTimeAppended++;
}

public class ArenaGameSession : GameSession
{
    public MoreSlugcats.ChallengeInformation.ChallengeMeta chMeta;
    public ArenaGameSession(RainWorldGame game) : base(game) { }
}

public class RainWorldGame
{
    public const float DefaultHeatSourceWarmth = 0.0022f;
    public ProcessManager manager;
    public GameSession session;
    public World world;
    public List<AbstractCreature> Players = new();
    public RoomCamera[] cameras;
    public RainWorld rainWorld => manager.rainWorld;
    public bool IsStorySession => session is StoryGameSession;
    public bool IsArenaSession => session is ArenaGameSession;
    public StoryGameSession GetStorySession => session as StoryGameSession;
    public ArenaGameSession GetArenaGameSession => session as ArenaGameSession;
    public SlugcatStats.Name StoryCharacter => GetStorySession?.saveStateNumber;
    public AbstractCreature FirstAlivePlayer => Players.FirstOrDefault(p => p.state.alive);

    /// <summary>A new story game as the game starts one for the character picked: its start room (SlugBase's, from the character file) loaded, the players placed there and one camera on it.</summary>
    public RainWorldGame(ProcessManager manager)
    {
        this.manager = manager;
        var character = rainWorld.progression.PlayingAsSlugcat;
        session = new StoryGameSession(character, this);
        PlayerGraphics.PopulateJollyColorArray(character);
        world = new World(this);
        var start = world.GetAbstractRoom(SlugBase.SlugBaseCharacter.TryGet(character, out var c) && c.StartRoom != null ? c.StartRoom : "SU_C04");
        cameras = new[] { new RoomCamera(this, 0) };
        for (int i = 0; i < rainWorld.options.JollyPlayerCount; i++)
        {
            var player = new AbstractCreature(world, new WorldCoordinate(start.index, 20, 100, -1), new EntityID(-1, i));
            player.state = new PlayerState(player, i, character);
            start.AddEntity(player);
            Players.Add(player);
        }
        start.RealizeRoom(world, this);
        cameras[0].MoveCamera(start.realizedRoom);
    }

    /// <summary>One update: players not yet in play come into their rooms, every loaded room updates and each camera draws.</summary>
    public void Update()
    {
        foreach (var p in Players.Where(p => p.realizedCreature == null && p.Room.realizedRoom != null)) p.RealizeInRoom();
        foreach (var room in world.abstractRooms.Select(a => a.realizedRoom).Where(r => r != null).ToList()) room.Update();
        foreach (var camera in cameras) { camera.DrawUpdate(0f, 1f); camera.hud.Update(); }
    }
}

public class World
{
    public RainWorldGame game;
    public List<AbstractRoom> abstractRooms = new();
    public World(RainWorldGame game) { this.game = game; }
    public AbstractRoom GetAbstractRoom(string name) => abstractRooms.FirstOrDefault(r => r.name == name) ?? AddRoom(name);
    public AbstractRoom GetAbstractRoom(int index) => abstractRooms[index];
    AbstractRoom AddRoom(string name) { var room = new AbstractRoom(name, abstractRooms.Count, this); abstractRooms.Add(room); return room; }
}

public class AbstractRoom
{
    public string name;
    public int index;
    public World world;
    public Room realizedRoom;
    public List<AbstractWorldEntity> entities = new();
    public AbstractRoom(string name, int index, World world) { this.name = name; this.index = index; this.world = world; }
    public void AddEntity(AbstractWorldEntity ent) { if (!entities.Contains(ent)) entities.Add(ent); ent.pos.room = index; }
    /// <summary>Loads the room; once loaded, the objects already in it come into play (players join from the game's update).</summary>
    public void RealizeRoom(World world, RainWorldGame game)
    {
        realizedRoom = new Room(game, world, this);
        realizedRoom.Loaded();
        foreach (var e in entities.OfType<AbstractPhysicalObject>().Where(e => e.realizedObject == null && !(e is AbstractCreature c && c.state is PlayerState)).ToList()) e.RealizeInRoom();
    }
}

public struct WorldCoordinate
{
    public int room, x, y, abstractNode;
    public WorldCoordinate(int room, int x, int y, int abstractNode) { this.room = room; this.x = x; this.y = y; this.abstractNode = abstractNode; }
}

public struct EntityID
{
    public int spawner, number;
    public EntityID(int spawner, int number) { this.spawner = spawner; this.number = number; }
}

namespace RWCustom
{
    public struct IntVector2
    {
        public int x, y;
        public IntVector2(int x, int y) { this.x = x; this.y = y; }
        public Vector2 ToVector2() => new(x, y);
    }

    public static class Custom
    {
        public static RainWorld rainWorld;
        public static Vector2 DirVec(Vector2 a, Vector2 b) => (b - a).normalized;
        public static Vector2 DegToVec(float deg) => new(Mathf.Sin(deg * Mathf.PI / 180f), (float)Math.Cos(deg * Mathf.PI / 180f));
        public static Vector2 RNV() => DegToVec(UnityEngine.Random.value * 360f);
        public static float LerpMap(float val, float fromA, float fromB, float toA, float toB) => Mathf.Lerp(toA, toB, Mathf.InverseLerp(fromA, fromB, val));
        public static Color hexToColor(string hex) => new(Convert.ToInt32(hex.Substring(0, 2), 16) / 255f, Convert.ToInt32(hex.Substring(2, 2), 16) / 255f, Convert.ToInt32(hex.Substring(4, 2), 16) / 255f);
        public static string colorToHex(Color c) { Color32 b = c; return $"{b.r:X2}{b.g:X2}{b.b:X2}"; }
    }
}

public static class ColorExtensions { public static Color CloneWithNewAlpha(this Color c, float alpha) => new(c.r, c.g, c.b, alpha); }

namespace MoreSlugcats
{
    /// <summary>
    /// Fixed at false here; in the game it is a Remix option that the player sets.
    /// </summary>
    public static class MMF { public static Configurable<bool> cfgIncreaseStuns = new(false); }
    public class ChallengeInformation { public class ChallengeMeta { } }
    public static class MoreSlugcatsEnums
    {
        public static class OracleID { public static readonly Oracle.OracleID DM = new("DM", true); }
        public static class SSOracleBehaviorAction { public static readonly SSOracleBehavior.Action Pebbles_SlumberParty = new("Pebbles_SlumberParty", true); }
    }
}
