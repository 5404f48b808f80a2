using Frosted;
using JollyCoop;
using RWCustom;
using SlugBase;
using UnityEngine;
using Xunit;

[Collection("game")]
public class GraphicsTests
{
    /// <summary>
    /// Directly in front means the same container and exactly one child index higher.
    /// </summary>
    static bool InFront(FNode node, FNode other) => node.container == other.container && node.container.GetChildIndex(node) == other.container.GetChildIndex(other) + 1;

    static Player WithScarf(RainWorldGame game, int player = 0)
    {
        // The update brings the player into play before the scarf is set; the camera then moves so
        // the new sprites get drawn.
        game.Update();
        var p = (Player)game.Players[player].realizedCreature;
        p.Bestowed().hasScarf = true;
        game.cameras[0].MoveCamera(p.room);
        return p;
    }

    /// <summary>Tail stripes, gloves, scarf and scarf stripes as drawn: colour hex, and ~ where not opaque.</summary>
    static string[] DrawnColours(Player p)
    {
        p.room.game.Update();
        var s = Play.Sprites(p);
        // Sprites 16, 12, 17 and 18 are the tail stripes, first glove, scarf and scarf stripes.
        return new[] { 16, 12, 17, 18 }.Select(i => Custom.colorToHex(s[i].color) + (s[i].color.a == 1f ? "" : "~")).ToArray();
    }

    [Fact]
    public void TheBestowedIsDrawnWithGlovesTailStripesAndOnceGivenAScarf()
    {
        var player = Play.Player(Play.Story(Enums.Bestowed));
        var cam = player.room.game.cameras[0];
        var s = Play.Sprites(player);
        // 17 sprites against White's 12 at the end: five sprites are added, indices 12 to 16. The
        // scarf adds two more, making 19.
        Assert.Equal(17, s.Length);
        Assert.True(InFront(s[12], s[5]) && InFront(s[13], s[6]) && s[12].container == cam.ReturnFContainer("Midground"));
        Assert.True(InFront(s[14], s[7]) && InFront(s[15], s[8]) && s[14].container == cam.ReturnFContainer("Foreground"));
        Assert.True(InFront(s[16], s[2]));
        var stripes = (TriangleMesh)s[16];
        Assert.Equal(((TriangleMesh)s[2]).triangles, stripes.triangles);
        Assert.Same(player.Bestowed().TailAtlas.elements[0], stripes.element);
        Assert.Equal((new Vector2(1f / 7f, 1f), new Vector2(3f / 7f, 0f), new Vector2(1f, 0f)), (stripes.UVvertices[3], stripes.UVvertices[6], stripes.UVvertices[14]));
        player.room.game.Update();
        // After one update the stripes use the tail's own vertex array, the same object, so they
        // bend with the tail without a copy.
        Assert.Same(((TriangleMesh)s[2]).vertices, stripes.vertices);

        s = Play.Sprites(WithScarf(player.room.game));
        Assert.Equal(19, s.Length);
        Assert.Equal(("ScarfA", "ScarfStripesA"), (s[17].element.name, s[18].element.name));
        Assert.True(InFront(s[17], s[9]) && InFront(s[18], s[17]));
        player.room.game.Update();
        Assert.Equal((s[0].x, s[0].y, s[0].x, s[0].y), (s[17].x, s[17].y, s[18].x, s[18].y));

        Assert.Equal(12, Play.Sprites(Play.Player(Play.Story(SlugcatStats.Name.White))).Length);
    }

    [Fact]
    public void GlovesFollowTheArmsAndTheHandsOnTerrain_AndTheTintLeavesTheSharedTextureAlone()
    {
        var player = Play.Player(Play.Story(Enums.Bestowed));
        var hands = ((PlayerGraphics)player.graphicsModule).hands;
        var s = Play.Sprites(player);
        hands[0].pos = player.bodyChunks[0].pos + new Vector2(14f, 0f);
        hands[1].reachedSnapPosition = true;
        s[5].scaleX = 2f;
        s[5].rotation = 30f;
        player.room.game.Update();
        Assert.Equal("PlayerArm7", s[5].element.name);
        // The glove takes its frame number and rotation from the arm (PlayerArm7 to PlayerGlove7),
        // but its scaleX is 2.7 where the arm's is 2, so it is not a plain copy.
        Assert.Equal(("PlayerGlove7", 2.7f, 30f, s[5].x, false), (s[12].element.name, s[12].scaleX, s[12].rotation, s[12].x, s[12].isVisible));
        // While the second hand is snapped to terrain, the terrain glove 15 shows and hand sprite
        // 8 hides. Glove 12 is hidden too until the snap ends.
        Assert.Equal(("OnTopOfTerrainGlove2", true, false), (s[15].element.name, s[15].isVisible, s[8].isVisible));
        Assert.Equal(("OnTopOfTerrainGlove", false), (s[14].element.name, s[14].isVisible));
        hands[1].reachedSnapPosition = false;
        player.room.game.Update();
        Assert.True(s[12].isVisible);

        var tinted = ((Texture2D)player.Bestowed().TailAtlas.texture).GetPixels32().Where(p => p.a == 255).ToList();
        Assert.NotEmpty(tinted);
        // The atlas copy is tinted the story stripe colour, while Plugin.TailTexture stays white.
        // The tint must act on a copy, never on the shared texture.
        Assert.All(tinted, p => Assert.Equal("6393FF", Custom.colorToHex(p)));
        Assert.All(Plugin.TailTexture.GetPixels32().Where(p => p.a == 255), p => Assert.Equal("FFFFFF", Custom.colorToHex(p)));
    }

    [Fact]
    public void TheDrawnColoursAreTheStoryOnesTheJollyPlayersChoiceOrTheArenaTable()
    {
        Assert.Equal(new[] { "6393FF", "FF8220", "FF8220", "00E9FF" }, DrawnColours(WithScarf(Play.Story(Enums.Bestowed))));

        var chosen = Enumerable.Range(0, 6).Select(i => new Color(i / 10f, 0.5f, 0.25f, 0.5f)).ToList();
        var custom = Play.Story(Enums.Bestowed, 1, rw => { rw.options.jollyColorMode = Options.JollyColorMode.CUSTOM; rw.options.jollyPlayerOptionsArray[0].customColors = chosen; });
        // The chosen colours have alpha 0.5, yet the expected strings have no ~, so the drawn
        // colours are opaque. Choices 2 to 5 map to the four sprites.
        Assert.Equal(chosen.Skip(2).Select(c => Custom.colorToHex(c)), DrawnColours(WithScarf(custom)));

        var arena = Play.Story(Enums.Bestowed, 6);
        arena.session = new ArenaGameSession(arena);
        Assert.Equal(new[] { "CC903F", "623109", "FFFFFF", "8CBF24" }, DrawnColours(WithScarf(arena, 5)));
    }

    [Fact]
    public void TheCharacterFileJollyAutoTheMenuColourAndTheCopiedRows()
    {
        Assert.True(SlugBaseCharacter.TryGet(Enums.Bestowed, out var chara));
        var file = chara.CustomColors;
        // Without Eyes in the file, EyesColor falls back to BDD1FF. The registry is static and
        // shared, so the finally block restores the file's list.
        chara.CustomColors = file.Where(c => c.Name != "Eyes").Select(c => new SlugBaseCharacter.CustomColor { Name = c.Name, Story = c.Name == "Body" ? new Color(1f, 0f, 0f) : c.Story }).ToList();
        try
        {
            var bestowed = Play.Player(Play.Story(Enums.Bestowed)).Bestowed();
            Assert.Equal(("FF0000", "BDD1FF"), (Custom.colorToHex(bestowed.BodyColor), Custom.colorToHex(bestowed.EyesColor)));
        }
        finally { chara.CustomColors = file; }

        var options = Play.Story(Enums.Bestowed).rainWorld.options;
        options.jollyColorMode = Options.JollyColorMode.AUTO;
        PlayerGraphics.PopulateJollyColorArray(Enums.Bestowed);
        var rows = PlayerGraphics.jollyColors;
        Assert.Equal(16, rows.Length);
        Assert.All(rows, r => Assert.Equal(3, r.Length));
        Assert.Equal(new[] { "2F4884", "BDD1FF", "6393FF" }, rows[0].Select(c => Custom.colorToHex(c.Value)));
        // Each AUTO row's first colour is the complementary colour of the row before it.
        for (int i = 1; i < rows.Length; i++) Assert.Equal(Custom.colorToHex(JollyCustom.GenerateComplementaryColor(rows[i - 1][0].Value)), Custom.colorToHex(rows[i][0].Value));

        var menu = new Color(0.28627452f, 0.30588236f, 0.827451f);
        Assert.Equal(menu, PlayerGraphics.JollyUniqueColorMenu(Enums.Bestowed, Enums.Bestowed, 0));
        Assert.Equal(rows[1][2], PlayerGraphics.JollyUniqueColorMenu(Enums.Bestowed, Enums.Bestowed, 1));
        options.jollyColorMode = Options.JollyColorMode.DEFAULT;
        Assert.Equal(menu, PlayerGraphics.JollyUniqueColorMenu(Enums.Bestowed, Enums.Bestowed, 3));
        Assert.Equal(Color.white, PlayerGraphics.JollyUniqueColorMenu(SlugcatStats.Name.White, SlugcatStats.Name.White, 0));
        PlayerGraphics.PopulateJollyColorArray(SlugcatStats.Name.White);
        Assert.Equal(4, PlayerGraphics.jollyColors.Length);

        options.jollyColorMode = Options.JollyColorMode.CUSTOM;
        PlayerGraphics.LoadJollyColorsFromOptions(1);
        // The row loaded from the options is the very array Plugin keeps.
        Assert.Same(PlayerGraphics.jollyColors[1], Plugin.jollyColors[1]);
        options.jollyPlayerOptionsArray[2].playerClass = SlugcatStats.Name.White;
        var kept = Plugin.jollyColors[2];
        PlayerGraphics.LoadJollyColorsFromOptions(2);
        // With player 2 set to White, loading leaves Plugin's row for that slot as it was.
        Assert.Same(kept, Plugin.jollyColors[2]);
    }
}
