using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The plug-in loaded once for the whole run, as the example loads it, with mods-init run twice.</summary>
public class Loaded
{
    public Loaded()
    {
        Host.LoadPlugin();
        var rainWorld = new RainWorld();
        rainWorld.OnModsInit();
        rainWorld.OnModsInit();
    }
}

[CollectionDefinition("game")]
public class GameCollection : ICollectionFixture<Loaded> { }

/// <summary>Games started as the game starts them.</summary>
public static class Play
{
    /// <summary>A new story game for the character, its start room loaded.</summary>
    public static RainWorldGame Story(SlugcatStats.Name who, int players = 1, Action<RainWorld> setup = null)
    {
        var rainWorld = new RainWorld();
        setup?.Invoke(rainWorld);
        rainWorld.progression.PlayingAsSlugcat = who;
        rainWorld.options.JollyPlayerCount = players;
        return new RainWorldGame(rainWorld.processManager);
    }

    /// <summary>The first player, after the update that brings it into play.</summary>
    public static Player Player(RainWorldGame game) { game.Update(); return (Player)game.Players[0].realizedCreature; }

    /// <summary>The sprites the first camera draws the player with.</summary>
    public static FSprite[] Sprites(Player player) => player.room.game.cameras[0].spriteLeasers.Single(l => l.drawableObject == player.graphicsModule).sprites;

    public static Room Load(RainWorldGame game, string name)
    {
        var room = game.world.GetAbstractRoom(name);
        room.RealizeRoom(game.world, game);
        return room.realizedRoom;
    }

    /// <summary>A game whose first player comes into the oracle's chamber (SS_AI or DM_AI), the camera there.</summary>
    public static (RainWorldGame game, SSOracleBehavior oracle, Player player) Visit(SlugcatStats.Name who, string chamber, Action<SaveState> save = null)
    {
        var game = Story(who);
        save?.Invoke(game.GetStorySession.saveState);
        var room = Load(game, chamber);
        var oracle = new Oracle(new AbstractPhysicalObject(game.world, AbstractPhysicalObject.AbstractObjectType.Oracle, null, new WorldCoordinate(room.abstractRoom.index, 30, 10, -1), new EntityID(-1, 99)), room);
        room.AddObject(oracle);
        game.Players[0].pos.room = room.abstractRoom.index;
        var player = Player(game);
        game.cameras[0].MoveCamera(room);
        return (game, oracle.oracleBehavior, player);
    }

    /// <summary>Runs updates until the condition holds (at most 5000); how many it took.</summary>
    public static int Until(this RainWorldGame game, Func<bool> done)
    {
        int updates = 0;
        while (!done() && updates++ < 5000) game.Update();
        return updates;
    }

    /// <summary>An object or creature of the room where the player stands.</summary>
    public static T Add<T>(Player player, Func<AbstractCreature, World, T> make) where T : PhysicalObject
    {
        var obj = make(new AbstractCreature(player.room.world, player.abstractCreature.pos, new EntityID(-1, 100)), player.room.world);
        player.room.AddObject(obj);
        return obj;
    }
}
