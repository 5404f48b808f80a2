/*
 * Checks what mod init leaves loaded: a single bestowed atlas that owns the glove and scarf
 * elements, a 64 by 16 tail texture, and the SlugBase character registered with CC_C05 as its
 * start room.
 */
using Frosted;
using Xunit;

[Collection("game")]
public class StartTests
{
    [Fact]
    public void ModsInitLoadsTheAtlasAndTailTextureOnce()
    {
        var atlas = Assert.Single(Futile.atlasManager.atlases, a => a.name == "atlases/bestowed");
        foreach (var name in new[] { "PlayerGlove0", "PlayerGlove12", "OnTopOfTerrainGlove", "OnTopOfTerrainGlove2", "ScarfA", "ScarfStripesA" })
            Assert.Same(atlas, Futile.atlasManager.GetElementWithName(name).atlas);
        Assert.Equal((64, 16), (Plugin.TailTexture.width, Plugin.TailTexture.height));
        Assert.True(SlugBase.SlugBaseCharacter.TryGet(Enums.Bestowed, out var bestowed));
        Assert.Equal("CC_C05", bestowed.StartRoom);
    }
}
