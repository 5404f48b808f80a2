/*
 * Checks the Bestowed opening tutorial. On a new game the players are set at the start and shown a
 * single prompt. The BestowedTutorial object is added to the start room only on the first cycle of
 * a Bestowed story session. Tests drive room and game updates through Play helpers and count
 * tutorial objects in room update lists.
 */
using Frosted;
using UnityEngine;
using Xunit;

[Collection("game")]
public class TutorialTests
{
    [Fact]
    public void ANewGameSetsThePlayersAtTheStartAndPromptsOnce()
    {
        var game = Play.Story(Enums.Bestowed, 2);
        // Five room-only updates show no prompt yet; the 30 full game updates that follow place
        // the players and raise it.
        for (int i = 0; i < 5; i++) game.Players[0].Room.realizedRoom.Update();
        Assert.Empty(game.cameras[0].hud.textPrompt.messages);

        for (int i = 0; i < 30; i++) game.Update();
        var players = game.Players.Select(p => (Player)p.realizedCreature).ToArray();
        // Player two stands 75 units right of player one, and on each player chunk 1 sits 10 above
        // chunk 0.
        Assert.Equal((new Vector2(525f, 2100f), new Vector2(525f, 2110f)), (players[0].bodyChunks[0].pos, players[0].bodyChunks[1].pos));
        Assert.Equal((new Vector2(600f, 2100f), new Vector2(600f, 2110f)), (players[1].bodyChunks[0].pos, players[1].bodyChunks[1].pos));
        Assert.All(players, p => Assert.True(p.standing));
        Assert.Contains("rock", Assert.Single(game.cameras[0].hud.textPrompt.messages));
    }

    [Fact]
    public void NoTutorialOnALaterCycleInAnotherRoomForAnotherSlugcatOrInAnArena_AndOnePerRoom()
    {
        static int Tutorials(Room room) => room.updateList.OfType<BestowedTutorial>().Count();
        var game = Play.Story(Enums.Bestowed);
        var start = game.Players[0].Room.realizedRoom;
        // Loading the start room adds exactly one tutorial.
        start.Loaded();
        Assert.Equal(1, Tutorials(start));
        Assert.Equal(0, Tutorials(Play.Load(game, "SU_C04")));
        // From cycle 1 on, even CC_C05 gets no tutorial.
        game.GetStorySession.saveState.cycleNumber = 1;
        Assert.Equal(0, Tutorials(Play.Load(game, "CC_C05")));

        var other = Play.Story(SlugcatStats.Name.White);
        Assert.Equal(0, Tutorials(Play.Load(other, "CC_C05")));
        var arena = Play.Story(Enums.Bestowed);
        // An arena session in the Bestowed's start room also gets none.
        arena.session = new ArenaGameSession(arena);
        Assert.Equal(0, Tutorials(Play.Load(arena, "CC_C05")));
    }
}
