/*
 * Checks how the Bestowed slugcat differs from the base game: spitting a swallowed rock as a
 * thrown weapon and the stuns it deals, the default regurgitation of other objects and by other
 * slugcats, cold gain in a blizzard without the scarf, and reading the scarf from the save. Each
 * test builds a story game through Play helpers and fills the stomach or sets room and option
 * state. It then steps the game and asserts positions, modes and counters. Global options changed
 * mid-test are restored in finally blocks, so later tests in the shared collection see the
 * defaults.
 */
using Frosted;
using RWCustom;
using SlugBase.SaveData;
using UnityEngine;
using Xunit;

[Collection("game")]
public class PlayerTests
{
    /// <summary>
    /// Puts a rock, or a Misc data pearl for any other type, straight into the player's stomach at
    /// the player's position and returns it; every object made here shares the same fixed EntityID.
    /// </summary>
    static AbstractPhysicalObject Swallow(Player player, AbstractPhysicalObject.AbstractObjectType type) =>
        player.objectInStomach = type == AbstractPhysicalObject.AbstractObjectType.Rock
            ? new AbstractPhysicalObject(player.room.world, type, null, player.abstractCreature.pos, new EntityID(-1, 50))
            : new DataPearl.AbstractDataPearl(player.room.world, type, null, player.abstractCreature.pos, new EntityID(-1, 50), DataPearl.AbstractDataPearl.DataPearlType.Misc);

    /// <summary>Holds pick-up until the stomach is empty; the number of updates it took.</summary>
    static int HoldPickUp(Player player)
    {
        player.input[0].pckp = true;
        return player.room.game.Until(() => player.objectInStomach == null);
    }

    [Fact]
    public void ASwallowedRockIsSpatAndStunsTheFirstCreatureItHits()
    {
        var player = Play.Player(Play.Story(Enums.Bestowed));
        var room = player.room;
        Swallow(player, AbstractPhysicalObject.AbstractObjectType.Rock);
        // The Bestowed regurgitates in 38 updates, for a pearl as well as a rock, while White
        // takes 111.
        Assert.Equal(38, HoldPickUp(player));

        var rock = room.updateList.OfType<Rock>().Single();
        Assert.True(rock.Frosted().isSpit);
        // The spat rock flies rightward in Thrown mode and is credited to the player, starting 10
        // to the right of and 2 above the head chunk checked below.
        Assert.Equal((Weapon.Mode.Thrown, player, new Vector2(535f, 2104f), new IntVector2(1, 0)), (rock.mode, (Creature)rock.thrownBy, rock.thrownPos, rock.throwDir));
        Assert.True(rock.firstChunk.vel.x > 0f);
        // The spit leaves three water drips, which the pearl case does not.
        Assert.Equal(3, room.updateList.OfType<WaterDrip>().Count());
        Assert.Contains(SoundID.Slugcat_Regurgitate_Item, room.playedSounds);
        Assert.Equal(new Vector2(525f, 2102f), player.bodyChunks[0].pos);

        var cicada = Play.Add(player, (a, w) => new Cicada(a, w));
        // The cicada sits 75 units ahead of the throw position, so five updates carry the rock
        // into it.
        cicada.firstChunk.HardSetPosition(new Vector2(610f, 2104f));
        for (int i = 0; i < 5; i++) room.game.Update();
        // A spit deals blunt damage of 1.25 with a 60-tick stun, then the rock drops to Free and
        // bounces back to the left.
        Assert.Equal((Creature.DamageType.Blunt, 1.25f, 60f), (cicada.violenceType, cicada.violenceDamage, cicada.violenceStun));
        Assert.Equal(Weapon.Mode.Free, rock.mode);
        Assert.True(rock.firstChunk.vel.x < 0f);
    }

    [Fact]
    public void TheSpitStunsLongerWithIncreasedStunsOrInAChallengeArena_AndOnlyOnTheFirstHit()
    {
        var player = Play.Player(Play.Story(Enums.Bestowed));
        var abstractRock = Swallow(player, AbstractPhysicalObject.AbstractObjectType.Rock);
        // Empties the stomach and realizes the rock in the room, so HitSomething can be called on
        // it directly without a spit.
        player.objectInStomach = null;
        player.room.abstractRoom.AddEntity(abstractRock);
        abstractRock.RealizeInRoom();
        var rock = (Rock)abstractRock.realizedObject;
        // Marks the rock as spat or not, gives it a rightward speed of 20, makes one direct hit on
        // crit and reports the stun left on it.
        float Stun(Creature crit, bool spit)
        {
            rock.Frosted().isSpit = spit;
            rock.firstChunk.vel = new Vector2(20f, 0f);
            rock.HitSomething(new SharedPhysics.CollisionResult(crit, crit.firstChunk, null, true, crit.firstChunk.pos), false);
            return crit.violenceStun;
        }

        // With increased stuns on, a spit doubles to 120 on a cicada or lantern mouse, but a plain
        // Creature still gets 60.
        MoreSlugcats.MMF.cfgIncreaseStuns.Value = true;
        try
        {
            Assert.Equal(120f, Stun(Play.Add(player, (a, w) => new Cicada(a, w)), true));
            Assert.Equal(120f, Stun(Play.Add(player, (a, w) => new LanternMouse(a, w)), true));
            Assert.Equal(60f, Stun(Play.Add(player, (a, w) => new Creature(a, w)), true));
        }
        finally { MoreSlugcats.MMF.cfgIncreaseStuns.Value = false; }
        Assert.Equal(60f, Stun(Play.Add(player, (a, w) => new Cicada(a, w)), true));

        var second = Play.Add(player, (a, w) => new Creature(a, w));
        // A hit that is not a spit falls to a 45 stun and 0.01 damage.
        Assert.Equal(45f, Stun(second, false));
        Assert.Equal(0.01f, second.violenceDamage);

        // An arena session with challenge metadata gives even a plain Creature the 120 stun.
        player.room.game.session = new ArenaGameSession(player.room.game) { chMeta = new MoreSlugcats.ChallengeInformation.ChallengeMeta() };
        Assert.Equal(120f, Stun(Play.Add(player, (a, w) => new Creature(a, w)), true));
    }

    [Fact]
    public void ANonRockOrAnotherSlugcatRegurgitatesTheGamesWay()
    {
        var player = Play.Player(Play.Story(Enums.Bestowed));
        var pearl = Swallow(player, AbstractPhysicalObject.AbstractObjectType.DataPearl);
        Assert.Equal(38, HoldPickUp(player));
        // The pearl appears at the main body chunk and leaves no drips.
        Assert.Equal(player.mainBodyChunk.pos, pearl.realizedObject.firstChunk.pos);
        Assert.Empty(player.room.updateList.OfType<WaterDrip>());

        var white = Play.Player(Play.Story(SlugcatStats.Name.White));
        var rock = Swallow(white, AbstractPhysicalObject.AbstractObjectType.Rock);
        Assert.Equal(111, HoldPickUp(white));
        // White's rock comes out Free, unmarked and at its main body chunk.
        Assert.Equal(Weapon.Mode.Free, ((Rock)rock.realizedObject).mode);
        Assert.False(((Rock)rock.realizedObject).Frosted().isSpit);
        Assert.Equal(white.mainBodyChunk.pos, rock.realizedObject.firstChunk.pos);
    }

    [Fact]
    public void WithoutTheScarfTheBestowedGrowsColderInABlizzard()
    {
        var player = Play.Player(Play.Story(Enums.Bestowed));
        // Sets the blizzard flag and exposure, runs one player update and returns how much
        // Hypothermia rose.
        float Gain(Player p, float exposure, bool blizzard = true)
        {
            p.room.blizzard = blizzard;
            p.HypothermiaExposure = exposure;
            float before = p.Hypothermia;
            p.Update(false);
            return p.Hypothermia - before;
        }
        // Gain scales with exposure: full exposure adds half of DefaultHeatSourceWarmth per
        // update, and half exposure adds a quarter.
        Assert.Equal(RainWorldGame.DefaultHeatSourceWarmth / 2f, Gain(player, 1f), 6);
        Assert.Equal(RainWorldGame.DefaultHeatSourceWarmth / 4f, Gain(player, 0.5f), 6);

        // There is no gain with MSC off, for White, with the scarf or outside a blizzard.
        ModManager.MSC = false;
        try { Assert.Equal(0f, Gain(player, 1f)); } finally { ModManager.MSC = true; }
        Assert.Equal(0f, Gain(Play.Player(Play.Story(SlugcatStats.Name.White)), 1f));
        player.Bestowed().hasScarf = true;
        Assert.Equal(0f, Gain(player, 1f));
        player.Bestowed().hasScarf = false;
        Assert.Equal(0f, Gain(player, 1f, blizzard: false));
    }

    [Fact]
    public void APlayerMadeInAStoryRoomTakesTheScarfFromTheSave()
    {
        var game = Play.Story(Enums.Bestowed);
        bool HasScarf(string room)
        {
            // Builds a Bestowed player in the named room without adding it to the world, so only
            // construction decides hasScarf.
            var ac = new AbstractCreature(game.world, new WorldCoordinate(game.world.GetAbstractRoom(room).index, 1, 1, -1), new EntityID(-1, 7));
            ac.state = new PlayerState(ac, 0, Enums.Bestowed);
            return new Player(ac, game.world).Bestowed().hasScarf;
        }
        Assert.False(HasScarf("CC_C05"));
        // The saved HasScarf flag grants the scarf in CC_C05 but not in SU_C04.
        game.GetStorySession.saveState.miscWorldSaveData.GetSlugBaseData().Set("HasScarf", true);
        Assert.True(HasScarf("CC_C05"));
        Assert.False(HasScarf("SU_C04"));
    }
}
