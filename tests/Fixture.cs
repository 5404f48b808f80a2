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

    /// <summary>An object or creature of the room where the player stands.</summary>
    public static T Add<T>(Player player, Func<AbstractCreature, World, T> make) where T : PhysicalObject
    {
        var obj = make(new AbstractCreature(player.room.world, player.abstractCreature.pos, new EntityID(-1, 100)), player.room.world);
        player.room.AddObject(obj);
        return obj;
    }
}
