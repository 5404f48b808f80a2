using SlugBase;

// Start the plug-in as BepInEx and Unity do, then run the game's mods-init.
Host.LoadPlugin();
var rainWorld = new RainWorld();
rainWorld.OnModsInit();

var atlas = Futile.atlasManager.atlases.Single(a => a.name == "atlases/bestowed");
Console.WriteLine($"Atlas {atlas.name}: {string.Join(", ", atlas.elements.Select(e => e.name))}");
Console.WriteLine($"Tail texture: {Frosted.Plugin.TailTexture.width} x {Frosted.Plugin.TailTexture.height}");
if (SlugBaseCharacter.TryGet(new SlugcatStats.Name("Bestowed"), out var bestowed))
{
    Console.WriteLine($"Character {bestowed.Name}: {bestowed.DisplayName}, starts in {bestowed.StartRoom}");
    foreach (var color in bestowed.CustomColors) Console.WriteLine($"  {color.Name}: #{RWCustom.Custom.colorToHex(color.Story)}");
}

// Start a new Bestowed story game with two players, as the game does when the character is picked.
rainWorld.progression.PlayingAsSlugcat = Frosted.Enums.Bestowed;
rainWorld.options.JollyPlayerCount = 2;
var game = new RainWorldGame(rainWorld.processManager);
for (int i = 0; i < 40; i++) game.Update();
foreach (var p in game.Players.Select(a => (Player)a.realizedCreature))
    Console.WriteLine($"Player {p.playerState.playerNumber} in {p.room.abstractRoom.name}: {p.bodyChunks[0].pos} and {p.bodyChunks[1].pos}, standing {p.standing}");
foreach (var message in game.cameras[0].hud.textPrompt.messages) Console.WriteLine($"Prompt: {message}");
