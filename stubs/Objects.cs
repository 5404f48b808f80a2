// Stand-in for Rain World itself: rooms, world entities, physical objects, creatures, the player and the rock, plain.
using System;
using System.Collections.Generic;
using System.Linq;
using RWCustom;
using UnityEngine;

public class UpdatableAndDeletable
{
    public Room room;
    public bool slatedForDeletetion;
    public virtual void Update(bool eu) { }
    public virtual void Destroy() => slatedForDeletetion = true;
}

public interface IDrawable
{
    void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam);
    void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos);
    void ApplyPalette(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, RoomPalette palette);
    void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner);
}

public class Room
{
    public RainWorldGame game;
    public World world;
    public AbstractRoom abstractRoom;
    public bool blizzard, lockedShortcuts;
    public float gravity = 1f;
    public List<UpdatableAndDeletable> updateList = new();
    public List<PhysicalObject>[] physicalObjects = { new(), new(), new() };
    /// <summary>The sounds played in this room (the game hands them to the camera's microphone).</summary>
    public List<SoundID> playedSounds = new();
    bool evenUpdate;
    public Room(RainWorldGame game, World world, AbstractRoom abstractRoom) { this.game = game; this.world = world; this.abstractRoom = abstractRoom; }
    public List<Player> PlayersInRoom => game.Players.Select(p => p.realizedCreature as Player).Where(p => p != null && p.room == this).ToList();
    public Vector2 MiddleOfTile(WorldCoordinate pos) => new(pos.x * 20f + 10f, pos.y * 20f + 10f);
    /// <summary>
    /// Loaded only runs its hooks around an empty body, while the game's Room.Loaded places the
    /// room's objects and creatures.
    /// </summary>
    public void Loaded() => On.Room._Loaded.Chain(self => { })(this);
    public void AddObject(UpdatableAndDeletable obj)
    {
        obj.room = this;
        updateList.Add(obj);
        if (obj is PhysicalObject p) physicalObjects[p.collisionLayer].Add(p);
    }
    public void RemoveObject(UpdatableAndDeletable obj) { updateList.Remove(obj); if (obj is PhysicalObject p) physicalObjects[p.collisionLayer].Remove(p); }
    public void PlaySound(SoundID soundId, BodyChunk chunk) => playedSounds.Add(soundId);
    public void PlaySound(SoundID soundId, Vector2 pos, float vol, float pitch) => playedSounds.Add(soundId);
    /// <summary>Runs the update list once; what was slated for deletion leaves it.</summary>
    public void Update()
    {
        // Only the update list runs here, with no physics or terrain collisions as in the game's
        // Room.Update, so objects move only as far as their own Update moves them.
        evenUpdate = !evenUpdate;
        foreach (var obj in updateList.ToList())
        {
            if (obj.slatedForDeletetion || obj.room != this) RemoveObject(obj);
            else obj.Update(evenUpdate);
        }
    }
}

public class AbstractWorldEntity
{
    public World world;
    public WorldCoordinate pos;
    public EntityID ID;
    public AbstractRoom Room => world.GetAbstractRoom(pos.room);
    public AbstractWorldEntity(World world, WorldCoordinate pos, EntityID ID) { this.world = world; this.pos = pos; this.ID = ID; }
}

public class AbstractPhysicalObject : AbstractWorldEntity
{
    public class AbstractObjectType : ExtEnum<AbstractObjectType>
    {
        public AbstractObjectType(string value, bool register = false) : base(value, register) { }
        public static readonly AbstractObjectType Creature = new("Creature", true), Oracle = new("Oracle", true), Rock = new("Rock", true), DataPearl = new("DataPearl", true), PebblesPearl = new("PebblesPearl", true);
    }
    public AbstractObjectType type;
    public PhysicalObject realizedObject;
    public AbstractPhysicalObject(World world, AbstractObjectType type, PhysicalObject realizedObject, WorldCoordinate pos, EntityID ID) : base(world, pos, ID) { this.type = type; this.realizedObject = realizedObject; }
    public virtual void Realize()
    {
        // Only rocks and data pearls can be realized here (any other type leaves realizedObject
        // null), unlike the game, which realizes each object type.
        if (realizedObject != null) return;
        if (type == AbstractObjectType.Rock) realizedObject = new Rock(this, world);
        else if (this is DataPearl.AbstractDataPearl) realizedObject = this is PebblesPearl.AbstractPebblesPearl ? new PebblesPearl(this, world) : new DataPearl(this, world);
    }
    /// <summary>Realizes the object and puts it into its room, which must be loaded.</summary>
    public void RealizeInRoom() { Realize(); realizedObject.PlaceInRoom(Room.realizedRoom); }
}

public class CreatureState { public AbstractCreature creature; public bool alive = true; public CreatureState(AbstractCreature creature) { this.creature = creature; } }

public class PlayerState : CreatureState
{
    public int playerNumber;
    public SlugcatStats.Name slugcatCharacter;
    public PlayerState(AbstractCreature crit, int playerNumber, SlugcatStats.Name slugcatCharacter) : base(crit) { this.playerNumber = playerNumber; this.slugcatCharacter = slugcatCharacter; }
}

public class AbstractCreature : AbstractPhysicalObject
{
    public CreatureState state;
    public Creature realizedCreature => realizedObject as Creature;
    public AbstractCreature(World world, WorldCoordinate pos, EntityID ID) : base(world, AbstractObjectType.Creature, null, pos, ID) { state = new CreatureState(this); }
    /// <summary>
    /// Only player creatures are realized in this stub, while the game realizes every creature
    /// type; any other creature keeps realizedObject null.
    /// </summary>
    public override void Realize() { if (realizedObject == null && state is PlayerState) realizedObject = new Player(this, world); }
}

public class BodyChunk
{
    public PhysicalObject owner;
    public Vector2 pos, lastPos, vel;
    public float rad, mass;
    public BodyChunk(PhysicalObject owner, float rad, float mass) { this.owner = owner; this.rad = rad; this.mass = mass; }
    public void HardSetPosition(Vector2 newPos) { pos = lastPos = newPos; vel = Vector2.zero; }
}

public class GenericBodyPart { public Vector2 pos, vel; }

public class PhysicalObject : UpdatableAndDeletable
{
    public class Appendage { public class Pos { } }
    public AbstractPhysicalObject abstractPhysicalObject;
    public BodyChunk[] bodyChunks;
    public GraphicsModule graphicsModule;
    public List<Creature.Grasp> grabbedBy = new();
    public int collisionLayer = 1;
    public bool evenUpdate;
    public BodyChunk firstChunk => bodyChunks[0];
    /// <summary>An object made while its room is loaded knows that room from the start.</summary>
    public PhysicalObject(AbstractPhysicalObject abstractPhysicalObject)
    {
        this.abstractPhysicalObject = abstractPhysicalObject;
        room = abstractPhysicalObject.world?.abstractRooms.ElementAtOrDefault(abstractPhysicalObject.pos.room)?.realizedRoom;
    }
    public override void Update(bool eu) => evenUpdate = eu;
    public virtual void InitiateGraphicsModule() { }
    public void DisposeGraphicsModule() => graphicsModule = null;
    /// <summary>Puts the object at its abstract position, with its graphics on the room's cameras.</summary>
    public virtual void PlaceInRoom(Room placeRoom)
    {
        placeRoom.AddObject(this);
        foreach (var chunk in bodyChunks) chunk.HardSetPosition(placeRoom.MiddleOfTile(abstractPhysicalObject.pos));
        InitiateGraphicsModule();
        if (graphicsModule != null) foreach (var cam in placeRoom.game?.cameras?.Where(c => c.room == placeRoom) ?? Enumerable.Empty<RoomCamera>()) cam.NewObjectInRoom(graphicsModule);
    }
}

public class Creature : PhysicalObject
{
    public class DamageType : ExtEnum<DamageType>
    {
        public DamageType(string value, bool register = false) : base(value, register) { }
        public static readonly DamageType Blunt = new("Blunt", true);
    }
    public class Grasp { public Creature grabber; public PhysicalObject grabbed; public Grasp(Creature grabber, PhysicalObject grabbed) { this.grabber = grabber; this.grabbed = grabbed; } }
    public float Hypothermia, HypothermiaExposure;
    /// <summary>The last violence taken, as it was given.</summary>
    public DamageType violenceType;
    public float violenceDamage, violenceStun;
    public AbstractCreature abstractCreature => abstractPhysicalObject as AbstractCreature;
    public BodyChunk mainBodyChunk => bodyChunks[0];
    public Creature(AbstractCreature abstractCreature, World world) : base(abstractCreature) { bodyChunks = new[] { new BodyChunk(this, 8f, 0.3f) }; }
    public virtual void Violence(BodyChunk source, Vector2? directionAndMomentum, BodyChunk hitChunk, PhysicalObject.Appendage.Pos hitAppendage, DamageType type, float damage, float stunBonus)
    {
        // Violence here only records its arguments, with no damage, stun or knock-back, unlike the
        // game's Creature.Violence.
        violenceType = type; violenceDamage = damage; violenceStun = stunBonus;
    }
}

public class Cicada : Creature { public Cicada(AbstractCreature abstractCreature, World world) : base(abstractCreature, world) { } }
public class LanternMouse : Creature { public LanternMouse(AbstractCreature abstractCreature, World world) : base(abstractCreature, world) { } }
namespace MoreSlugcats { public class Yeek : Creature { public Yeek(AbstractCreature abstractCreature, World world) : base(abstractCreature, world) { } } }

public class Player : Creature
{
    public struct InputPackage { public int x; public bool pckp; }
    public InputPackage[] input = new InputPackage[10];
    public SlugcatStats slugcatStats;
    public int swallowAndRegurgitateCounter, flipDirection = 1;
    public AbstractPhysicalObject objectInStomach;
    public bool standing;
    public PlayerState playerState => abstractCreature.state as PlayerState;
    public SlugcatStats.Name SlugCatClass => slugcatStats.name;
    public int ThrowDirection => input[0].x != 0 ? input[0].x : flipDirection;
    public JollyCoop.JollyMenu.JollyPlayerOptions JollyOption => Custom.rainWorld.options.jollyPlayerOptionsArray[playerState.playerNumber];

    public Player(AbstractCreature abstractCreature, World world) : base(abstractCreature, world) => On.Player._ctor.Chain((self, ac, w) =>
    {
        self.bodyChunks = new[] { new BodyChunk(self, 9f, 0.35f), new BodyChunk(self, 8f, 0.35f) };
        self.slugcatStats = new SlugcatStats((ac.state as PlayerState).slugcatCharacter);
    })(this, abstractCreature, world);

    public override void Update(bool eu) => On.Player._Update.Chain((self, e) => self.UpdateBody(e))(this, eu);
    void UpdateBody(bool eu) { base.Update(eu); GrabUpdate(eu); }

    /// <summary>Pick-up held raises the counter each update; past 110 with something swallowed, the player regurgitates it.</summary>
    public void GrabUpdate(bool eu) => On.Player._GrabUpdate.Chain((self, e) =>
    {
        // The counter here only leads to regurgitating: a held object is never swallowed, as it
        // would be in the game.
        self.swallowAndRegurgitateCounter = self.input[0].pckp ? self.swallowAndRegurgitateCounter + 1 : 0;
        if (self.swallowAndRegurgitateCounter > 110 && self.objectInStomach != null) { self.Regurgitate(); self.swallowAndRegurgitateCounter = 0; }
    })(this, eu);

    /// <summary>The stomach object comes out loose at the mouth, and the stomach is empty.</summary>
    public void Regurgitate() => On.Player._Regurgitate.Chain(self =>
    {
        if (self.objectInStomach == null) return;
        self.room.abstractRoom.AddEntity(self.objectInStomach);
        self.objectInStomach.pos = self.abstractCreature.pos;
        self.objectInStomach.RealizeInRoom();
        self.objectInStomach.realizedObject.firstChunk.HardSetPosition(self.mainBodyChunk.pos);
        self.objectInStomach = null;
    })(this);

    public override void InitiateGraphicsModule() { if (graphicsModule == null) graphicsModule = new PlayerGraphics(this); }
}

public static class SharedPhysics
{
    public struct CollisionResult
    {
        public PhysicalObject obj;
        public BodyChunk chunk;
        public PhysicalObject.Appendage.Pos onAppendagePos;
        public bool hitSomething;
        public Vector2 collisionPoint;
        public CollisionResult(PhysicalObject obj, BodyChunk chunk, PhysicalObject.Appendage.Pos onAppendagePos, bool hitSomething, Vector2 collisionPoint) { this.obj = obj; this.chunk = chunk; this.onAppendagePos = onAppendagePos; this.hitSomething = hitSomething; this.collisionPoint = collisionPoint; }
    }
}

public class Weapon : PhysicalObject
{
    public class Mode : ExtEnum<Mode>
    {
        public Mode(string value, bool register = false) : base(value, register) { }
        public static readonly Mode Free = new("Free", true), Thrown = new("Thrown", true);
    }
    public Mode mode = Mode.Free;
    public Creature thrownBy;
    public Vector2 thrownPos;
    public IntVector2 throwDir;
    public int vibrate;
    public float rotationSpeed;
    public Weapon(AbstractPhysicalObject abstractPhysicalObject, World world) : base(abstractPhysicalObject) { bodyChunks = new[] { new BodyChunk(this, 5f, 0.07f) }; }
    public void ChangeMode(Mode newMode) => mode = newMode;
    public void SetRandomSpin() => rotationSpeed = (UnityEngine.Random.value < 0.5f ? -1f : 1f) * Mathf.Lerp(50f, 150f, UnityEngine.Random.value);
    /// <summary>Thrown from thrownPos along throwDir, at a speed scaled by the force.</summary>
    public virtual void Thrown(Creature thrownBy, Vector2 thrownPos, Vector2? firstFrameTraceFromPos, IntVector2 throwDir, float frc, bool eu)
    {
        this.thrownBy = thrownBy; this.thrownPos = thrownPos; this.throwDir = throwDir;
        ChangeMode(Mode.Thrown);
        firstChunk.HardSetPosition(thrownPos);
        firstChunk.vel = throwDir.ToVector2() * 20f * frc;
    }
    public virtual bool HitSomething(SharedPhysics.CollisionResult result, bool eu) => false;
    /// <summary>In flight it moves, and hits the first creature (not its thrower) whose chunk it touches.</summary>
    public override void Update(bool eu)
    {
        base.Update(eu);
        if (mode != Mode.Thrown) return;
        // Thrown weapons here fly in a straight line at a fixed velocity, with no gravity or
        // terrain collision as in the game, and keep flying until they touch a creature.
        firstChunk.pos += firstChunk.vel;
        foreach (var crit in room.physicalObjects.SelectMany(l => l).OfType<Creature>().Where(c => c != thrownBy).ToList())
            foreach (var chunk in crit.bodyChunks)
                if (Vector2.Distance(chunk.pos, firstChunk.pos) < chunk.rad + firstChunk.rad) { HitSomething(new SharedPhysics.CollisionResult(crit, chunk, null, true, firstChunk.pos), eu); return; }
    }
}

public class Rock : Weapon
{
    public Rock(AbstractPhysicalObject abstractPhysicalObject, World world) : base(abstractPhysicalObject, world) { }
    public override bool HitSomething(SharedPhysics.CollisionResult result, bool eu) => On.Rock._HitSomething.Chain((self, r, e) =>
    {
        if (r.obj == null) return false;
        (r.obj as Creature)?.Violence(self.firstChunk, self.firstChunk.vel * self.firstChunk.mass, r.chunk, r.onAppendagePos, Creature.DamageType.Blunt, 0.01f, 45f);
        self.ChangeMode(Mode.Free);
        self.firstChunk.vel *= -0.5f;
        self.room.PlaySound(SoundID.Rock_Hit_Creature, self.firstChunk);
        return true;
    })(this, result, eu);
}

public class LizardGraphics { }
public class CosmeticSprite : UpdatableAndDeletable { public Vector2 pos, vel; }
public class WaterDrip : CosmeticSprite { public WaterDrip(Vector2 pos, Vector2 vel, bool waterColor) { this.pos = pos; this.vel = vel; } }
public class ExplosionSpikes : CosmeticSprite { public ExplosionSpikes(Room room, Vector2 pos, int spikes, float innerRad, float lifeTime, float width, float length, Color color) { this.pos = pos; } }
public class Spark : CosmeticSprite { public Spark(Vector2 pos, Vector2 vel, Color color, LizardGraphics lizard, int standardLife, int exceptionalLife) { this.pos = pos; this.vel = vel; } }
