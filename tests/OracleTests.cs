using Frosted;
using MoreSlugcats;
using SlugBase.SaveData;
using Xunit;

[Collection("game")]
public class OracleTests
{
    [Fact]
    public void FivePebblesMeetsTheBestowedOnceSpeaksAndSendsItOutWithoutViolence()
    {
        var (game, b, _) = Play.Visit(Enums.Bestowed, "SS_AI");
        var save = game.GetStorySession.saveState;
        var shown = game.cameras[0].hud.dialogBox.shownMessages;
        Assert.Equal(Enums.SSOracle.Bestowed_SSActionGeneral, b.action);
        Assert.Contains(Assert.IsType<Hooks.SSOracleMeetBestowed>(b.currSubBehavior), b.allSubBehaviors);
        Assert.True(b.oracle.room.lockedShortcuts);

        game.Until(() => b.inActionCounter == 100);
        // After 100 updates in the action: karma cap 6, the dummy ghost counted 2, one
        // death-persistent save and one SS conversation had.
        Assert.Equal((6, 2, 1, 1), (save.deathPersistentSaveData.karmaCap, save.deathPersistentSaveData.ghostsTalkedTo[Enums.PebblesDummyGhost], game.rainWorld.progression.deathPersistentSaves, save.miscWorldSaveData.SSaiConversationsHad));
        Assert.Equal(80, game.cameras[0].hud.karmaMeter.forceVisibleCounter);
        Assert.Equal(20, b.oracle.room.updateList.OfType<Spark>().Count());
        Assert.Equal(Enums.SSOracle.Bestowed_SSConvoFirstMeet, b.conversation.id);
        // The first message appears more than 160 updates after the conversation starts.
        Assert.True(game.Until(() => shown.Count > 0) > 160);

        game.Until(() => b.action != Enums.SSOracle.Bestowed_SSActionGeneral);
        // Adding 2400 makes the tuple match only when inActionCounter is 0, so the counter
        // restarts on the throw-out.
        Assert.Equal((SSOracleBehavior.Action.ThrowOut_ThrowOut, 2400), (b.action, b.inActionCounter + 2400));
        Assert.Equal(8, shown.Count);
        Assert.Equal((".  .  .", "Best of luck"), (shown[0], shown[7][..12]));

        var interrupts = new List<int>();
        game.Until(() =>
        {
            // One throw-out count is recorded for each message beyond the first eight. Only every
            // other message is checked below.
            if (shown.Count > 8 && shown.Count != interrupts.Count + 8) interrupts.Add(b.throwOutCounter);
            return b.action != SSOracleBehavior.Action.ThrowOut_ThrowOut;
        });
        // The throw-out ends in the slumber party at throwOutCounter 3300, without turning to kill
        // on sight.
        Assert.Equal((MoreSlugcatsEnums.SSOracleBehaviorAction.Pebbles_SlumberParty, 3300), (b.action, b.throwOutCounter));
        Assert.Equal(new[] { 980, 1530, 2100, 2900 }, interrupts.Where((_, i) => i % 2 == 0));
    }

    [Fact]
    public void TheThrowOutRefusesKillOnSightEndsForAPearl_AndLaterVisitsFindTheSlumberParty()
    {
        var (game, b, player) = Play.Visit(Enums.Bestowed, "SS_AI");
        b.NewAction(SSOracleBehavior.Action.ThrowOut_ThrowOut);
        b.NewAction(SSOracleBehavior.Action.ThrowOut_KillOnSight);
        Assert.Equal(SSOracleBehavior.Action.ThrowOut_ThrowOut, b.action);
        b.inspectPearl = new DataPearl(player.objectInStomach = new DataPearl.AbstractDataPearl(game.world, AbstractPhysicalObject.AbstractObjectType.DataPearl, null, player.abstractCreature.pos, new EntityID(-1, 3), DataPearl.AbstractDataPearl.DataPearlType.Misc), game.world);
        game.Update();
        // A pearl to inspect ends the throw-out within one update.
        Assert.Equal(MoreSlugcatsEnums.SSOracleBehaviorAction.Pebbles_SlumberParty, b.action);

        // One SS conversation already had skips the meeting and goes straight to the slumber
        // party.
        Assert.Equal(MoreSlugcatsEnums.SSOracleBehaviorAction.Pebbles_SlumberParty, Play.Visit(Enums.Bestowed, "SS_AI", s => s.miscWorldSaveData.SSaiConversationsHad = 1).oracle.action);
        // A death after the meeting keeps its death-persistent data but not the world state: the meeting plays again, the karma cap stays.
        var (again, replay, _) = Play.Visit(Enums.Bestowed, "SS_AI", s => { s.deathPersistentSaveData.karmaCap = 6; s.deathPersistentSaveData.ghostsTalkedTo[Enums.PebblesDummyGhost] = 2; });
        again.Until(() => replay.inActionCounter == 100);
        Assert.Equal((6, Enums.SSOracle.Bestowed_SSConvoFirstMeet), (again.GetStorySession.saveState.deathPersistentSaveData.karmaCap, replay.conversation?.id));
        var other = Play.Visit(SlugcatStats.Name.White, "SS_AI").oracle;
        Assert.Equal(SSOracleBehavior.Action.General_Idle, other.action);
        other.NewAction(SSOracleBehavior.Action.ThrowOut_KillOnSight);
        Assert.Equal(SSOracleBehavior.Action.ThrowOut_KillOnSight, other.action);
    }

    [Fact]
    public void LooksToTheMoonGreetsTheBestowedAndGivesItTheScarf()
    {
        var (game, b, player) = Play.Visit(Enums.Bestowed, "DM_AI");
        var save = game.GetStorySession.saveState.miscWorldSaveData;
        Assert.Equal(Enums.DMOracle.Bestowed_DMActionGeneral, b.action);
        Assert.IsType<Hooks.DMSleepoverBehavior>(b.currSubBehavior);
        Assert.True(b.oracle.room.lockedShortcuts);
        game.Until(() => b.conversation != null);
        // The conversation starts at inActionCounter 80. Its text events are the file's lines
        // after the first, with the SPECEVENT lines left out.
        Assert.Equal((Enums.DMOracle.Bestowed_DMConvoFirstMeet, 80), (b.conversation.id, b.inActionCounter));
        var lines = File.ReadAllLines(Path.Combine(Host.ModFolder(), "text/text_eng/1225.txt")).Skip(1).ToList();
        Assert.Equal(lines.Where(l => !l.StartsWith("SPECEVENT")), b.conversation.events.OfType<Conversation.TextEvent>().Select(e => e.text));

        game.Until(() => Plugin.givingScarf);
        // HasScarf is saved as soon as the giving starts, 28 updates before the player has the
        // scarf.
        Assert.True(save.GetSlugBaseData().TryGet("HasScarf", out bool saved) && saved);
        Assert.Equal((true, 0.025f), (b.oracle.room.lockedShortcuts, b.killFac));
        Assert.Equal(28, game.Until(() => player.Bestowed().hasScarf));
        Assert.Contains(Play.Sprites(player), s => s.element.name == "ScarfA");
        Assert.Contains(Play.Sprites(player), s => s.element.name == "ScarfStripesA");
        game.Until(() => !Plugin.givingScarf);
        // During the giving, shortcuts stay locked and killFac holds 0.025. When it ends, they
        // unlock and killFac returns to 0.
        Assert.Equal((false, 0f), (b.oracle.room.lockedShortcuts, b.killFac));

        b.LockShortcuts();
        game.Until(() => save.smPearlTagged);
        Assert.Equal(lines.Count - 1, game.cameras[0].hud.dialogBox.shownMessages.Count);
        // Shortcuts locked again by hand are unlocked by the time the pearl is tagged.
        Assert.False(b.oracle.room.lockedShortcuts);
    }

    [Fact]
    public void LaterVisitsToTheMoonGetTheSecondMeetingTheWelcomeOrAGreeting()
    {
        static (SSOracleBehavior, int) Visit(int? metTwice)
        {
            var (game, b, _) = Play.Visit(Enums.Bestowed, "DM_AI", s =>
            {
                s.miscWorldSaveData.smPearlTagged = true;
                if (metTwice.HasValue) s.miscWorldSaveData.GetSlugBaseData().Set("MetMoonTwice", metTwice.Value);
            });
            b.oracle.room.game.GetStorySession.saveState.miscWorldSaveData.GetSlugBaseData().TryGet("MetMoonTwice", out int count);
            return (b, count);
        }
        var (second, count) = Visit(null);
        // With no count saved, the second meeting plays and the read-back count is 0.
        Assert.Equal((Enums.DMOracle.Bestowed_DMConvoSecondMeet, 0), (second.conversation.id, count));
        var (welcome, afterWelcome) = Visit(0);
        Assert.Equal(("Welcome back friendly creature.", 4, 1), (welcome.dialogBox.shownMessages[0], welcome.dialogBox.messages.Count, afterWelcome));
        var (greeting, afterGreeting) = Visit(2);
        // Each later visit raises MetMoonTwice by one (0 to 1, 2 to 3). A count of 0 gets the
        // four-line welcome; 2 gets a greeting with the player's name.
        Assert.Equal(3, afterGreeting);
        Assert.Contains(greeting.NameForPlayer(), greeting.dialogBox.shownMessages[0]);
    }

    [Fact]
    public void TheMoonTakesUpALoosePearlOnlyWithTheMark()
    {
        var (game, b, player) = Play.Visit(Enums.Bestowed, "DM_AI", s => { s.miscWorldSaveData.smPearlTagged = true; s.miscWorldSaveData.GetSlugBaseData().Set("MetMoonTwice", 1); });
        DataPearl Taken(DataPearl.AbstractDataPearl pearl, bool mark = true, bool held = false)
        {
            // Each try clears the last inspected pearl and then removes its pearl, so the tries do
            // not affect one another.
            b.inspectPearl = null;
            game.GetStorySession.saveState.deathPersistentSaveData.theMark = mark;
            b.oracle.room.abstractRoom.AddEntity(pearl);
            pearl.RealizeInRoom();
            if (held) pearl.realizedObject.grabbedBy.Add(new Creature.Grasp(player, pearl.realizedObject));
            game.Update();
            b.oracle.room.RemoveObject(pearl.realizedObject);
            return b.inspectPearl;
        }
        DataPearl.AbstractDataPearl Misc() => new(game.world, AbstractPhysicalObject.AbstractObjectType.DataPearl, null, player.abstractCreature.pos, new EntityID(-1, 4), DataPearl.AbstractDataPearl.DataPearlType.Misc);
        Assert.Null(Taken(Misc(), mark: false));
        Assert.Null(Taken(Misc(), held: true));
        // A Pebbles pearl numbered -1 is refused and one numbered 0 is taken. A loose pearl is
        // taken only with the mark and when nobody holds it.
        Assert.Null(Taken(new PebblesPearl.AbstractPebblesPearl(game.world, null, player.abstractCreature.pos, new EntityID(-1, 5), -1)));
        Assert.IsType<PebblesPearl>(Taken(new PebblesPearl.AbstractPebblesPearl(game.world, null, player.abstractCreature.pos, new EntityID(-1, 6), 0)));
        var misc = Misc();
        Assert.Same(Taken(misc), misc.realizedObject);
    }
}
