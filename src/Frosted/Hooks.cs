/*
 * Adds a custom slugcat, Bestowed, to the game by attaching handlers to game methods through On
 * hooks. Its players read a saved scarf flag and lose heat in blizzards when they have no scarf.
 * Swallowed rocks are spat out as weapons that stun the first creature they hit. Extra glove,
 * tail-stripe and scarf sprites are appended to the player graphics and coloured per Jolly Co-op
 * or arena slot. Both oracles get custom meetings, dialogue, a scarf gift and throw-out lines.
 * These pieces share state through Plugin.givingScarf, Plugin.jollyColors, the static
 * oracleBehavior and the SlugBase save keys HasScarf and MetMoonTwice, and nothing runs until
 * ApplyHooks is called.
 */
namespace Frosted;

using BepInEx;
using MoreSlugcats;
using RWCustom;
using SlugBase.SaveData;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Every handler is a private static method and receives the original method as orig; calling orig
/// runs the game's own behaviour, and skipping it replaces that behaviour outright.
/// </summary>
public static class Hooks {
    /// <summary>
    /// Shared across all calls: SSOracleBehavior_SeePlayer stores the behaviour that saw a Bestowed
    /// player here and then uses it to start the general action.
    /// </summary>
    private static SSOracleBehavior oracleBehavior;

    /// <summary>
    /// Subscribes the player handlers; each subscription adds one more handler, so this must run
    /// once per session.
    /// </summary>
    private static void ApplyPlayerHooks() {
        On.Player.ctor += Player_ctor;
        On.Player.Update += Player_Update;
        On.Player.GrabUpdate += Player_GrabUpdate;
        On.Player.Regurgitate += Player_Regurgitate;
    }

    /// <summary>
    /// Restores the scarf after the player is built, so graphics built afterwards can size their
    /// sprite array by hasScarf.
    /// </summary>
    private static void Player_ctor(On.Player.orig_ctor orig, Player self, AbstractCreature abstractCreature, World world) {
        orig(self, abstractCreature, world);

        // Players created without a room, or outside a story game (an arena), skip the save lookup.
        if (self.SlugCatClass != Enums.Bestowed || self.room == null || !self.room.game.IsStorySession) {
            return;
        }

        // The key is written by SSOracleBehavior_SpecialEvent; with no stored key the player keeps
        // whatever hasScarf the Bestowed data started with.
        SlugBaseSaveData miscData = self.room.game.GetStorySession.saveState.miscWorldSaveData.GetSlugBaseData();
        if (miscData.TryGet("HasScarf", out bool hasScarf)) {
            self.Bestowed().hasScarf = hasScarf;
        }
    }

    /// <summary>
    /// Cold exposure runs after the game's own update, so this heat loss stacks on top of the
    /// normal blizzard cooling.
    /// </summary>
    private static void Player_Update(On.Player.orig_Update orig, Player self, bool eu) {
        orig(self, eu);

        if (self.room != null && self.room.blizzard) {
            if (ModManager.MSC && self.SlugCatClass == Enums.Bestowed && !self.Bestowed().hasScarf) {
                // The added cold scales with exposure from 0 up to half a heat source's warmth; at
                // exposure 0.5 that is a quarter of DefaultHeatSourceWarmth per update.
                self.Hypothermia += Mathf.Lerp(0, RainWorldGame.DefaultHeatSourceWarmth / 2, self.HypothermiaExposure);
            }
        }
    }

    /// <summary>
    /// The counter is captured before orig so the hook can tell whether the game advanced
    /// swallowing or regurgitating during this update.
    /// </summary>
    private static void Player_GrabUpdate(On.Player.orig_GrabUpdate orig, Player self, bool eu) {
        int swallowAndRegurgitateCounter = self.swallowAndRegurgitateCounter;

        orig(self, eu);

        if (self.SlugCatClass != Enums.Bestowed) {
            return;
        }

        // Each update in which orig raised the counter gets two more steps, e.g. 10 to 11 becomes
        // 13, so Bestowed swallows and spits faster; updates where it fell or held are left alone.
        if (self.swallowAndRegurgitateCounter > swallowAndRegurgitateCounter) self.swallowAndRegurgitateCounter += 2;
    }

    /// <summary>
    /// Rocks in a Bestowed stomach are spat as thrown weapons instead of being dropped; every other
    /// case, including an empty stomach, runs the game's regurgitation unchanged.
    /// </summary>
    private static void Player_Regurgitate(On.Player.orig_Regurgitate orig, Player self) {
        if (self.SlugCatClass != Enums.Bestowed || self.objectInStomach == null) {
            orig(self);
            return;
        }

        bool isRock = self.objectInStomach.type == AbstractPhysicalObject.AbstractObjectType.Rock;

        if (!isRock) {
            orig(self);
            return;
        }

        // The abstract rock must join the room's entity list before RealizeInRoom, or it would
        // have no physical object to throw.
        self.room.abstractRoom.AddEntity(self.objectInStomach);

        // if this isn't here, the regurgitation will happen in the middle of the room sometimes
        self.objectInStomach.pos = self.abstractCreature.pos;

        self.objectInStomach.RealizeInRoom();

        // The rock starts at the head chunk (bodyChunks[0]), and dir points from the hips
        // (bodyChunks[1]) toward the head.
        Vector2 spawnPos = self.bodyChunks[0].pos;
        Vector2 dir = Custom.DirVec(self.bodyChunks[1].pos, self.bodyChunks[0].pos);
        // When the body is more vertical than horizontal with the head on top, the spawn point
        // moves 5 units past the head, and dir flips downward, tilts 0.4 toward the facing side
        // and is renormalised.
        if (Mathf.Abs(self.bodyChunks[0].pos.y - self.bodyChunks[1].pos.y) > Math.Abs(self.bodyChunks[0].pos.x - self.bodyChunks[1].pos.x) && self.bodyChunks[0].pos.y > self.bodyChunks[1].pos.y) {
            spawnPos += Custom.DirVec(self.bodyChunks[1].pos, self.bodyChunks[0].pos) * 5f;
            dir *= -1f;
            dir.x += 0.4f * self.flipDirection;
            dir.Normalize();
        }

        // HardSetPosition moves the chunk without carrying velocity, so the rock appears at the
        // mouth and does not fly in from where it was realized.
        self.objectInStomach.realizedObject.firstChunk.HardSetPosition(spawnPos);
        // The throw is always horizontal in the facing direction. It starts 10 units ahead and 4
        // up, and its first-frame trace begins 10 units behind the body. The rock is then flagged
        // isSpit so Rock_HitSomething can treat its first hit specially.
        IntVector2 throwDir = new(self.ThrowDirection, 0);
        Vector2 thrownPos = self.firstChunk.pos + (throwDir.ToVector2() * 10f) + new Vector2(0f, 4f);

        (self.objectInStomach.realizedObject as Rock).Thrown(self, thrownPos, self.mainBodyChunk.pos - throwDir.ToVector2() * 10f, throwDir, 1.75f, self.evenUpdate);

        (self.objectInStomach.realizedObject as Rock).Frosted().isSpit = true;

        // Pushing the head back along dir by 2 units gives a small recoil; in the upright case dir
        // was flipped, so the head moves up instead.
        self.bodyChunks[0].pos -= dir * 2f;
        self.bodyChunks[0].vel -= dir * 2f;

        // The head wobble needs a graphics module, which a player without one does not have.
        if (self.graphicsModule != null) {
            GenericBodyPart head = (self.graphicsModule as PlayerGraphics).head;
            head.vel += Custom.RNV() * Random.value * 3f;
        }

        // Three water drips burst from the spawn point, each moving mostly along dir at a random 2
        // to 6 units plus up to 3 units of random scatter.
        for (int i = 0; i < 3; i++) {
            self.room.AddObject(new WaterDrip(spawnPos + Custom.RNV() * Random.value * 1.5f, Custom.RNV() * 3f * Random.value + dir * Mathf.Lerp(2f, 6f, Random.value), false));
        }

        self.room.PlaySound(SoundID.Slugcat_Regurgitate_Item, self.mainBodyChunk);
        // orig is never called on this path, so the stomach must be emptied here or the rock would
        // still count as swallowed.
        self.objectInStomach = null;
    }

    /// <summary>
    /// Subscribes the graphics and Jolly colour handlers; like the player hooks, this must run
    /// once.
    /// </summary>
    private static void ApplyPlayerGraphicsHooks() {
        On.PlayerGraphics.ctor += PlayerGraphics_ctor;
        On.PlayerGraphics.InitiateSprites += PlayerGraphics_InitiateSprites;
        On.PlayerGraphics.AddToContainer += PlayerGraphics_AddToContainer;
        On.PlayerGraphics.ApplyPalette += PlayerGraphics_ApplyPalette;
        On.PlayerGraphics.DrawSprites += PlayerGraphics_DrawSprites;
        On.PlayerGraphics.JollyUniqueColorMenu += PlayerGraphics_JollyUniqueColorMenu;
        On.PlayerGraphics.LoadJollyColorsFromOptions += PlayerGraphics_LoadJollyColorsFromOptions;
        On.PlayerGraphics.PopulateJollyColorArray += PlayerGraphics_PopulateJollyColorArray;
    }

    /// <summary>
    /// Only AUTO colour mode for a Bestowed reference is replaced; every other mode or slugcat
    /// builds its colours through orig.
    /// </summary>
    private static void PlayerGraphics_PopulateJollyColorArray(On.PlayerGraphics.orig_PopulateJollyColorArray orig, SlugcatStats.Name reference) {
        if (reference != Enums.Bestowed || Custom.rainWorld.options.jollyColorMode != Options.JollyColorMode.AUTO) {
            orig(reference);
            return;
        }

        // Sixteen player slots with three body-part colours each; the whole static table is
        // rebuilt on every call.
        PlayerGraphics.jollyColors = new Color?[16][];
        JollyCoop.JollyCustom.Log("Initializing colors... reference " + reference);

        for (int i = 0; i < PlayerGraphics.jollyColors.Length; i++) {
            PlayerGraphics.jollyColors[i] = new Color?[3];
            JollyCoop.JollyCustom.Log("Need to generate colors for player " + i);

            // Player 0 takes the slugcat's default hex colours when it has them, and falls back to
            // white, black and green for any part that is missing.
            if (i == 0) {
                List<string> defaultCols = PlayerGraphics.DefaultBodyPartColorHex(reference);
                PlayerGraphics.jollyColors[0][0] = Color.white;
                PlayerGraphics.jollyColors[0][1] = Color.black;
                PlayerGraphics.jollyColors[0][2] = Color.green;
                if (defaultCols.Count >= 1) {
                    PlayerGraphics.jollyColors[0][0] = Custom.hexToColor(defaultCols[0]);
                }

                if (defaultCols.Count >= 2) {
                    PlayerGraphics.jollyColors[0][1] = Custom.hexToColor(defaultCols[1]);
                }

                if (defaultCols.Count >= 3) {
                    PlayerGraphics.jollyColors[0][2] = Custom.hexToColor(defaultCols[2]);
                }

                continue;
            }

            // Each later player is derived from the previous player's body colour, so slot i
            // depends on slot i-1 and the loop must run in ascending order.
            Color baseColor = JollyCoop.JollyCustom.GenerateComplementaryColor(PlayerGraphics.JollyColor(i - 1, 0));
            PlayerGraphics.jollyColors[i][0] = baseColor;

            Color inverse = JollyCoop.JollyCustom.GenerateClippedInverseColor(baseColor);
            HSLColor hslInverse = JollyCoop.JollyCustom.RGB2HSL(inverse);
            // The inverse colour is scaled by its own lightness plus 0.45, so dark inverses fade
            // more: lightness 0.3 gives a scalar of 0.75, which leaves lightness 0.225 and
            // saturation times 0.75.
            float brightScalar = hslInverse.lightness + 0.45f;
            hslInverse.lightness *= brightScalar;
            hslInverse.saturation *= brightScalar;
            PlayerGraphics.jollyColors[i][1] = hslInverse.rgb;

            Color handColor = JollyCoop.JollyCustom.GenerateComplementaryColor(hslInverse.rgb);
            HSLColor hslHandColor = JollyCoop.JollyCustom.RGB2HSL(handColor);
            // Saturation and lightness each move 80 percent of the way to 1, e.g. 0.5 becomes 0.9,
            // so the third colour is always bright.
            hslHandColor.saturation = Mathf.Lerp(hslHandColor.saturation, 1f, 0.8f);
            hslHandColor.lightness = Mathf.Lerp(hslHandColor.lightness, 1f, 0.8f);
            PlayerGraphics.jollyColors[i][2] = hslHandColor.rgb;
            JollyCoop.JollyCustom.Log("Generating auto color for player " + i);
        }
    }

    /// <summary>
    /// Only six-entry arrays are copied to Plugin.jollyColors, since GetCustomBestowedStoryColor
    /// reads indices 2 through 5 from them.
    /// </summary>
    private static void PlayerGraphics_LoadJollyColorsFromOptions(On.PlayerGraphics.orig_LoadJollyColorsFromOptions orig, int playerNumber) {
        orig(playerNumber);

        if (PlayerGraphics.jollyColors[playerNumber].Length == 6) {
            Plugin.jollyColors[playerNumber] = PlayerGraphics.jollyColors[playerNumber];
        }
    }

    /// <summary>
    /// Colours and the tail atlas are set up before InitiateSprites runs, because InitiateSprites
    /// reads TailAtlas when it maps the stripe UVs.
    /// </summary>
    private static void PlayerGraphics_ctor(On.PlayerGraphics.orig_ctor orig, PlayerGraphics self, PhysicalObject ow) {
        orig(self, ow);

        if (!self.player.IsBestowed(out BestowedPlayerData bestowed)) {
            return;
        }

        bestowed.SetupColors(self);
        bestowed.LoadTailAtlas();
    }

    /// <summary>
    /// The Bestowed sprites are appended after everything orig created, so the game's own sprite
    /// indices stay unchanged.
    /// </summary>
    private static void PlayerGraphics_InitiateSprites(On.PlayerGraphics.orig_InitiateSprites orig, PlayerGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam) {
        orig(self, sLeaser, rCam);

        if (!self.player.IsBestowed(out BestowedPlayerData bestowed)) {
            return;
        }

        // With N sprites from orig, the layout is: gloves at N and N+1, terrain gloves at N+2 and
        // N+3, tail stripes at N+4, scarf at N+5 and scarf stripes at N+6.
        bestowed.gloveSpriteA = sLeaser.sprites.Length;
        bestowed.gloveSpriteB = bestowed.gloveSpriteA + 1;
        bestowed.terrainGloveSpriteA = bestowed.gloveSpriteB + 1;
        bestowed.terrainGloveSpriteB = bestowed.terrainGloveSpriteA + 1;
        bestowed.tailStripesSprite = bestowed.terrainGloveSpriteB + 1;

        bestowed.scarfSprite = bestowed.tailStripesSprite + 1;
        bestowed.scarfStripeSprite = bestowed.scarfSprite + 1;

        // Without a scarf only five slots are added, so the scarf indices lie past the array end;
        // every later use of them first checks sprites.Length.
        Array.Resize(ref sLeaser.sprites, sLeaser.sprites.Length + (bestowed.hasScarf ? 7 : 5));
        sLeaser.sprites[bestowed.gloveSpriteA] = new FSprite("PlayerGlove0");
        sLeaser.sprites[bestowed.gloveSpriteB] = new FSprite("PlayerGlove0");
        sLeaser.sprites[bestowed.terrainGloveSpriteA] = new FSprite("OnTopOfTerrainHand");
        sLeaser.sprites[bestowed.terrainGloveSpriteB] = new FSprite("OnTopOfTerrainHand");
        // The stripe mesh shares the triangle list of sprite 2, the tail mesh, so DrawSprites can
        // copy that mesh's vertices onto it one for one.
        sLeaser.sprites[bestowed.tailStripesSprite] = new TriangleMesh("Futile_White", (sLeaser.sprites[2] as TriangleMesh).triangles, false);

        if (bestowed.hasScarf) {
            sLeaser.sprites[bestowed.scarfStripeSprite] = new FSprite("ScarfStripesA");
            sLeaser.sprites[bestowed.scarfSprite] = new FSprite("ScarfA");
        }

        // UVs are remapped only when the atlas has at least one element; otherwise the stripe mesh
        // keeps its default mapping.
        if (sLeaser.sprites.Length > bestowed.tailStripesSprite
            && sLeaser.sprites[bestowed.tailStripesSprite] is TriangleMesh mesh
            && bestowed.TailAtlas.elements != null
            && bestowed.TailAtlas.elements.Count > 0) {
            mesh.element = bestowed.TailAtlas.elements[0];

            // The tail is a strip: even vertices lie on the v=0 edge and odd ones on v=1, and u
            // advances by one step for every pair of vertices.
            for (int i = mesh.vertices.Length - 1; i >= 0; i--) {
                // Integer division makes the step per pair: with 14 vertices, vertex 5 gets u =
                // 2/7. The final vertex becomes the tip at (1, 0).
                float u = (float)(i / 2) / (mesh.vertices.Length / 2);
                Vector2 uv;
                if (i % 2 == 0) {
                    uv = new Vector2(u, 0f);
                } else if (i < mesh.vertices.Length - 1) {
                    uv = new Vector2(u, 1f);
                } else {
                    uv = new Vector2(1f, 0f);
                }

                // The 0 to 1 coordinates are then scaled into the element's own rectangle inside
                // the atlas texture.
                uv.x = Mathf.Lerp(mesh.element.uvBottomLeft.x, mesh.element.uvTopRight.x, uv.x);
                uv.y = Mathf.Lerp(mesh.element.uvBottomLeft.y, mesh.element.uvTopRight.y, uv.y);
                mesh.UVvertices[i] = uv;
            }
        }

        // Calling AddToContainer again places the new sprites, which the AddToContainer hook can
        // only do now that the indices are set.
        self.AddToContainer(sLeaser, rCam, null);
    }

    /// <summary>
    /// This moves the extra sprites into their layers and stacks them against the game's own arm,
    /// hand, tail and body sprites.
    /// </summary>
    private static void PlayerGraphics_AddToContainer(On.PlayerGraphics.orig_AddToContainer orig, PlayerGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner) {
        orig(self, sLeaser, rCam, newContatiner);

        if (!self.player.IsBestowed(out BestowedPlayerData bestowed)) {
            return;
        }

        // This skips any call made before InitiateSprites has set the indices and grown the array,
        // when the sprites do not exist yet.
        if (bestowed.scarfStripeSprite <= 0 || sLeaser.sprites.Length <= bestowed.terrainGloveSpriteB) {
            return;
        }

        // Gloves and the scarf go to the Midground layer; terrain gloves go to Foreground so they
        // stay visible over terrain like the hands they replace.
        FContainer container = rCam.ReturnFContainer("Midground");
        FContainer foregroundContainer = rCam.ReturnFContainer("Foreground");
        // Arm sprites 5 and 6 and terrain-hand sprites 7 and 8 are pushed behind sprite 0 before
        // their gloves are stacked directly in front of each one.
        sLeaser.sprites[5].MoveBehindOtherNode(sLeaser.sprites[0]);
        sLeaser.sprites[6].MoveBehindOtherNode(sLeaser.sprites[0]);
        sLeaser.sprites[7].MoveBehindOtherNode(sLeaser.sprites[0]);
        sLeaser.sprites[8].MoveBehindOtherNode(sLeaser.sprites[0]);
        // A node belongs to one container at a time, so each sprite is removed before AddChild;
        // only then can MoveInFrontOfOtherNode order it against its partner.
        sLeaser.sprites[bestowed.gloveSpriteA].RemoveFromContainer();
        container.AddChild(sLeaser.sprites[bestowed.gloveSpriteA]);
        sLeaser.sprites[bestowed.gloveSpriteA].MoveInFrontOfOtherNode(sLeaser.sprites[5]);
        sLeaser.sprites[bestowed.gloveSpriteB].RemoveFromContainer();
        container.AddChild(sLeaser.sprites[bestowed.gloveSpriteB]);
        sLeaser.sprites[bestowed.gloveSpriteB].MoveInFrontOfOtherNode(sLeaser.sprites[6]);
        sLeaser.sprites[bestowed.terrainGloveSpriteA].RemoveFromContainer();
        foregroundContainer.AddChild(sLeaser.sprites[bestowed.terrainGloveSpriteA]);
        sLeaser.sprites[bestowed.terrainGloveSpriteA].MoveInFrontOfOtherNode(sLeaser.sprites[7]);
        sLeaser.sprites[bestowed.terrainGloveSpriteB].RemoveFromContainer();
        foregroundContainer.AddChild(sLeaser.sprites[bestowed.terrainGloveSpriteB]);
        sLeaser.sprites[bestowed.terrainGloveSpriteB].MoveInFrontOfOtherNode(sLeaser.sprites[8]);

        // The scarf sits just in front of sprite 9, and its stripes sit just in front of the
        // scarf.
        if (bestowed.hasScarf && sLeaser.sprites.Length > bestowed.scarfStripeSprite) {
            sLeaser.sprites[bestowed.scarfSprite].RemoveFromContainer();
            container.AddChild(sLeaser.sprites[bestowed.scarfSprite]);
            sLeaser.sprites[bestowed.scarfSprite].MoveInFrontOfOtherNode(sLeaser.sprites[9]);
            sLeaser.sprites[bestowed.scarfStripeSprite].RemoveFromContainer();
            container.AddChild(sLeaser.sprites[bestowed.scarfStripeSprite]);
            sLeaser.sprites[bestowed.scarfStripeSprite].MoveInFrontOfOtherNode(sLeaser.sprites[bestowed.scarfSprite]);

        }

        // Sprite 2, the tail, is pushed behind sprite 1, and the stripes are then layered directly
        // over the tail.
        if (sLeaser.sprites.Length > bestowed.tailStripesSprite) {
            sLeaser.sprites[2].MoveBehindOtherNode(sLeaser.sprites[1]);
            container.AddChild(sLeaser.sprites[bestowed.tailStripesSprite]);
            sLeaser.sprites[bestowed.tailStripesSprite].MoveInFrontOfOtherNode(sLeaser.sprites[2]);
        }
    }

    /// <summary>
    /// Sets the stripe mesh to StripesColor when the palette is applied; the guard skips players
    /// whose sprites have not been extended.
    /// </summary>
    private static void PlayerGraphics_ApplyPalette(On.PlayerGraphics.orig_ApplyPalette orig, PlayerGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, RoomPalette palette) {
        orig(self, sLeaser, rCam, palette);

        if (!self.player.IsBestowed(out BestowedPlayerData bestowed) || !(sLeaser.sprites.Length > bestowed.gloveSpriteA)) {
            return;
        }

        if (sLeaser.sprites.Length > bestowed.tailStripesSprite) {
            sLeaser.sprites[bestowed.tailStripesSprite].color = bestowed.StripesColor;
        }
    }

    /// <summary>
    /// Runs after orig has posed every sprite each frame, then copies those poses onto the extra
    /// sprites and recolours them.
    /// </summary>
    private static void PlayerGraphics_DrawSprites(On.PlayerGraphics.orig_DrawSprites orig, PlayerGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos) {
        orig(self, sLeaser, rCam, timeStacker, camPos);

        if (!self.player.IsBestowed(out BestowedPlayerData bestowed) || !(sLeaser.sprites.Length > bestowed.gloveSpriteA)) {
            return;
        }

        Color customScarfStripesColor;
        Color customScarfColor;
        Color customGloveColor;
        Color customTailColor;
        // Arena players take fixed per-slot colours (player number modulo 4), while story players
        // take Jolly colours or built-in defaults, looked up by body-part index 2 to 5.
        if (rCam.room.game.IsArenaSession) {
            customScarfStripesColor = GetCustomBestowedArenaColor(bestowed, self.player.JollyOption.playerNumber % 4, bestowed.scarfStripeSprite);
            customScarfColor = GetCustomBestowedArenaColor(bestowed, self.player.JollyOption.playerNumber % 4, bestowed.scarfSprite);
            customGloveColor = GetCustomBestowedArenaColor(bestowed, self.player.JollyOption.playerNumber % 4, bestowed.gloveSpriteA);
            customTailColor = GetCustomBestowedArenaColor(bestowed, self.player.JollyOption.playerNumber % 4, bestowed.tailStripesSprite);
        } else {
            customScarfStripesColor = GetCustomBestowedStoryColor(self.player.JollyOption.playerNumber, 5);
            customScarfColor = GetCustomBestowedStoryColor(self.player.JollyOption.playerNumber, 4);
            customGloveColor = GetCustomBestowedStoryColor(self.player.JollyOption.playerNumber, 3);
            customTailColor = GetCustomBestowedStoryColor(self.player.JollyOption.playerNumber, 2);
        }

        // Gloves are drawn 35 percent larger than the arm or hand sprite they cover.
        float gloveScale = 1.35f;

        // The arm sprite's current element name is read so the glove can use the matching frame.
        string arm = (sLeaser.sprites[5] as FFacetElementNode).element.name;
        if (!string.IsNullOrWhiteSpace(arm) && arm.Contains("PlayerArm") && sLeaser.sprites.Length > bestowed.gloveSpriteA) {
            // The text after "PlayerArm" (9 characters) is the frame suffix; a name ending
            // "PlayerArm3" gives "3", so the glove uses "PlayerGlove3".
            string elementEnding = arm[(arm.LastIndexOf("PlayerArm", StringComparison.InvariantCultureIgnoreCase) + 9)..];
            Vector2 pos = new Vector2(sLeaser.sprites[5].x, sLeaser.sprites[5].y);
            sLeaser.sprites[bestowed.gloveSpriteA].scaleX = sLeaser.sprites[5].scaleX * gloveScale;
            sLeaser.sprites[bestowed.gloveSpriteA].scaleY = sLeaser.sprites[5].scaleY * gloveScale;
            sLeaser.sprites[bestowed.gloveSpriteA].rotation = sLeaser.sprites[5].rotation;
            sLeaser.sprites[bestowed.gloveSpriteA].anchorX = sLeaser.sprites[5].anchorX;
            sLeaser.sprites[bestowed.gloveSpriteA].anchorY = sLeaser.sprites[5].anchorY;
            // A glove is hidden while terrain-hand sprite 8 is visible. It is checked here, before
            // the terrain glove code below hides sprite 8 for this frame.
            sLeaser.sprites[bestowed.gloveSpriteA].isVisible = sLeaser.sprites[5].isVisible && !sLeaser.sprites[8].isVisible;
            sLeaser.sprites[bestowed.gloveSpriteA].x = pos.x;
            sLeaser.sprites[bestowed.gloveSpriteA].y = pos.y;
            (sLeaser.sprites[bestowed.gloveSpriteA] as FFacetElementNode).element = Futile.atlasManager.GetElementWithName("PlayerGlove" + elementEnding);
            sLeaser.sprites[bestowed.gloveSpriteA].color = customGloveColor;
        }

        string arm2 = (sLeaser.sprites[6] as FFacetElementNode).element.name;
        if (!string.IsNullOrWhiteSpace(arm2) && arm2.Contains("PlayerArm") && sLeaser.sprites.Length > bestowed.gloveSpriteB) {
            string elementEnding2 = arm2[(arm2.LastIndexOf("PlayerArm", StringComparison.InvariantCultureIgnoreCase) + 9)..];
            Vector2 pos2 = new Vector2(sLeaser.sprites[6].x, sLeaser.sprites[6].y);

            sLeaser.sprites[bestowed.gloveSpriteB].scaleX = sLeaser.sprites[6].scaleX * gloveScale;
            sLeaser.sprites[bestowed.gloveSpriteB].scaleY = sLeaser.sprites[6].scaleY * gloveScale;
            sLeaser.sprites[bestowed.gloveSpriteB].rotation = sLeaser.sprites[6].rotation;
            sLeaser.sprites[bestowed.gloveSpriteB].anchorX = sLeaser.sprites[6].anchorX;
            sLeaser.sprites[bestowed.gloveSpriteB].anchorY = sLeaser.sprites[6].anchorY;
            sLeaser.sprites[bestowed.gloveSpriteB].isVisible = sLeaser.sprites[6].isVisible && !sLeaser.sprites[8].isVisible;
            sLeaser.sprites[bestowed.gloveSpriteB].x = pos2.x;
            sLeaser.sprites[bestowed.gloveSpriteB].y = pos2.y;
            (sLeaser.sprites[bestowed.gloveSpriteB] as FFacetElementNode).element = Futile.atlasManager.GetElementWithName("PlayerGlove" + elementEnding2);
            sLeaser.sprites[bestowed.gloveSpriteB].color = customGloveColor;
        }

        string terrainGlove = (sLeaser.sprites[7] as FFacetElementNode).element.name;
        if (!string.IsNullOrWhiteSpace(terrainGlove) && terrainGlove.Contains("OnTopOfTerrainHand") && sLeaser.sprites.Length > bestowed.terrainGloveSpriteA) {
            // The same suffix trick is used with "OnTopOfTerrainHand" (18 characters), so a hand
            // frame ending in "2" maps to "OnTopOfTerrainGlove2".
            string elementEnding = terrainGlove[(terrainGlove.LastIndexOf("OnTopOfTerrainHand", StringComparison.InvariantCultureIgnoreCase) + 18)..];
            Vector2 pos = new Vector2(sLeaser.sprites[7].x, sLeaser.sprites[7].y);

            sLeaser.sprites[bestowed.terrainGloveSpriteA].scaleX = sLeaser.sprites[7].scaleX * gloveScale;
            sLeaser.sprites[bestowed.terrainGloveSpriteA].scaleY = sLeaser.sprites[7].scaleY * gloveScale;
            sLeaser.sprites[bestowed.terrainGloveSpriteA].rotation = sLeaser.sprites[7].rotation;
            sLeaser.sprites[bestowed.terrainGloveSpriteA].anchorX = sLeaser.sprites[7].anchorX;
            sLeaser.sprites[bestowed.terrainGloveSpriteA].anchorY = sLeaser.sprites[7].anchorY;
            sLeaser.sprites[bestowed.terrainGloveSpriteA].isVisible = sLeaser.sprites[7].isVisible;
            sLeaser.sprites[bestowed.terrainGloveSpriteA].x = pos.x;
            sLeaser.sprites[bestowed.terrainGloveSpriteA].y = pos.y;
            (sLeaser.sprites[bestowed.terrainGloveSpriteA] as FFacetElementNode).element = Futile.atlasManager.GetElementWithName("OnTopOfTerrainGlove" + elementEnding);
            sLeaser.sprites[bestowed.terrainGloveSpriteA].color = customGloveColor;
            // The game's terrain hand is hidden because the glove drawn in its place covers the
            // same pose.
            sLeaser.sprites[7].isVisible = false;
        }

        string terrainGlove2 = (sLeaser.sprites[8] as FFacetElementNode).element.name;
        if (!string.IsNullOrWhiteSpace(terrainGlove2) && terrainGlove2.Contains("OnTopOfTerrainHand") && sLeaser.sprites.Length > bestowed.terrainGloveSpriteB) {
            string elementEnding = terrainGlove2[(terrainGlove2.LastIndexOf("OnTopOfTerrainHand", StringComparison.InvariantCultureIgnoreCase) + 18)..];
            Vector2 pos = new Vector2(sLeaser.sprites[8].x, sLeaser.sprites[8].y);

            sLeaser.sprites[bestowed.terrainGloveSpriteB].scaleX = sLeaser.sprites[8].scaleX * gloveScale;
            sLeaser.sprites[bestowed.terrainGloveSpriteB].scaleY = sLeaser.sprites[8].scaleY * gloveScale;
            sLeaser.sprites[bestowed.terrainGloveSpriteB].rotation = sLeaser.sprites[8].rotation;
            sLeaser.sprites[bestowed.terrainGloveSpriteB].anchorX = sLeaser.sprites[8].anchorX;
            sLeaser.sprites[bestowed.terrainGloveSpriteB].anchorY = sLeaser.sprites[8].anchorY;
            sLeaser.sprites[bestowed.terrainGloveSpriteB].isVisible = sLeaser.sprites[8].isVisible;
            sLeaser.sprites[bestowed.terrainGloveSpriteB].x = pos.x;
            sLeaser.sprites[bestowed.terrainGloveSpriteB].y = pos.y;
            (sLeaser.sprites[bestowed.terrainGloveSpriteB] as FFacetElementNode).element = Futile.atlasManager.GetElementWithName("OnTopOfTerrainGlove" + elementEnding);
            sLeaser.sprites[bestowed.terrainGloveSpriteB].color = customGloveColor;
            sLeaser.sprites[8].isVisible = false;
        }

        // Both scarf sprites follow sprite 0 exactly, with no extra scaling, and are skipped when
        // the scarf slots were never allocated.
        if (sLeaser.sprites.Length > bestowed.scarfStripeSprite) {
            Vector2 pos = new Vector2(sLeaser.sprites[0].x, sLeaser.sprites[0].y);
            sLeaser.sprites[bestowed.scarfSprite].scaleX = sLeaser.sprites[0].scaleX;
            sLeaser.sprites[bestowed.scarfSprite].scaleY = sLeaser.sprites[0].scaleY;
            sLeaser.sprites[bestowed.scarfSprite].rotation = sLeaser.sprites[0].rotation;
            sLeaser.sprites[bestowed.scarfSprite].anchorX = sLeaser.sprites[0].anchorX;
            sLeaser.sprites[bestowed.scarfSprite].anchorY = sLeaser.sprites[0].anchorY;
            sLeaser.sprites[bestowed.scarfSprite].x = pos.x;
            sLeaser.sprites[bestowed.scarfSprite].y = pos.y;
            (sLeaser.sprites[bestowed.scarfSprite] as FFacetElementNode).element = Futile.atlasManager.GetElementWithName("ScarfA");
            sLeaser.sprites[bestowed.scarfSprite].color = customScarfColor;

            sLeaser.sprites[bestowed.scarfStripeSprite].scaleX = sLeaser.sprites[0].scaleX;
            sLeaser.sprites[bestowed.scarfStripeSprite].scaleY = sLeaser.sprites[0].scaleY;
            sLeaser.sprites[bestowed.scarfStripeSprite].rotation = sLeaser.sprites[0].rotation;
            sLeaser.sprites[bestowed.scarfStripeSprite].anchorX = sLeaser.sprites[0].anchorX;
            sLeaser.sprites[bestowed.scarfStripeSprite].anchorY = sLeaser.sprites[0].anchorY;
            sLeaser.sprites[bestowed.scarfStripeSprite].x = pos.x;
            sLeaser.sprites[bestowed.scarfStripeSprite].y = pos.y;
            (sLeaser.sprites[bestowed.scarfStripeSprite] as FFacetElementNode).element = Futile.atlasManager.GetElementWithName("ScarfStripesA");
            sLeaser.sprites[bestowed.scarfStripeSprite].color = customScarfStripesColor;
        }

        // Each frame the stripe mesh takes the tail mesh's vertices and transform, so the stripes
        // bend with the tail.
        if (sLeaser.sprites.Length > bestowed.tailStripesSprite && sLeaser.sprites[bestowed.tailStripesSprite] is TriangleMesh mesh) {
            mesh.vertices = (sLeaser.sprites[2] as TriangleMesh).vertices;
            mesh.scaleX = sLeaser.sprites[2].scaleX;
            mesh.scaleY = sLeaser.sprites[2].scaleY;
            mesh.rotation = sLeaser.sprites[2].rotation;
            mesh.anchorX = sLeaser.sprites[2].anchorX;
            mesh.anchorY = sLeaser.sprites[2].anchorY;
            mesh.x = sLeaser.sprites[2].x;
            mesh.y = sLeaser.sprites[2].y;
            mesh.color = customTailColor;
        }
    }

    /// <summary>
    /// In DEFAULT mode every Bestowed slot shows one fixed menu colour, and in AUTO mode player 0
    /// does too; other cases use the game's colour.
    /// </summary>
    private static Color PlayerGraphics_JollyUniqueColorMenu(On.PlayerGraphics.orig_JollyUniqueColorMenu orig, SlugcatStats.Name slugName, SlugcatStats.Name reference, int playerNumber) {
        if ((Custom.rainWorld.options.jollyColorMode == Options.JollyColorMode.DEFAULT ||
            (playerNumber == 0 && Custom.rainWorld.options.jollyColorMode == Options.JollyColorMode.AUTO))
            && slugName == Enums.Bestowed) {
            return new Color(0.28627452f, 0.30588236f, 0.827451f);
        } else return orig(slugName, reference, playerNumber);
    }

    /// <summary>
    /// In CUSTOM mode the colour comes from Plugin.jollyColors with alpha forced to 1; an unset
    /// entry becomes the default Color, so it shows as opaque black.
    /// </summary>
    private static Color GetCustomBestowedStoryColor(int playerNumber, int bodyPartIndex) {
        if (Custom.rainWorld.options.jollyColorMode == Options.JollyColorMode.CUSTOM) {
            return Plugin.jollyColors[playerNumber][bodyPartIndex].GetValueOrDefault().CloneWithNewAlpha(1);
        }

        // Index 2 is tail stripes, 3 gloves, 4 scarf and 5 scarf stripes; any other index logs an
        // error with a stack trace and draws white.
        return bodyPartIndex switch {
            2 => new Color(0.388f, 0.576f, 1f),//"#6393FF",
            3 or 4 => new Color(1f, 0.51f, 0.125f), //"#FF8220"
            5 => new Color(0f, 0.914f, 1f), //"#00E9FF"
            _ => error(),
        };

        static Color error() {
            Plugin.FLogger.LogError("Invalid bodyPartIndex!\n" + StackTraceUtility.ExtractStackTrace());
            return Color.white;
        }
    }

    /// <summary>
    /// Picks a fixed colour for a sprite index and arena slot 0 to 3, where slot 3 always falls to
    /// the default branch.
    /// </summary>
    private static Color GetCustomBestowedArenaColor(BestowedPlayerData bestowed, int playerNumber, int bodyPartIndex) {
        if (bodyPartIndex == bestowed.scarfSprite) {
            return playerNumber switch {
                0 => new Color(0.62f, 0.835f, 1f),
                1 => new Color(1f, 1f, 1f),
                2 => new Color(1f, 1f, 1f),
                _ => new Color(1f, 1f, 1f)
            };
        } else if (bodyPartIndex == bestowed.scarfStripeSprite) {
            return playerNumber switch {
                0 => new Color(0.62f, 0.835f, 1f),
                1 => new Color(0.549f, 0.749f, 0.141f),
                2 => new Color(0.804f, 0.157f, 0.541f),
                _ => new Color(1f, 1f, 1f),
            };
        } else if (bodyPartIndex >= bestowed.gloveSpriteA && bodyPartIndex <= bestowed.terrainGloveSpriteB) {
            // Both glove pairs match this range because their four indices are consecutive, from
            // gloveSpriteA to terrainGloveSpriteB.
            return playerNumber switch {
                0 => new Color(0.153f, 0.18f, 0.443f),
                1 => new Color(0.384f, 0.192f, 0.035f),
                2 => new Color(0.537f, 0.039f, 0.231f),
                _ => new Color(1f, 1f, 1f),
            };
        } else if (bodyPartIndex == bestowed.tailStripesSprite) {
            return playerNumber switch {
                0 => new Color(0.698f, 0.69f, 0.882f),
                1 => new Color(0.8f, 0.565f, 0.247f),
                2 => new Color(0.718f, 0.306f, 0.306f),
                _ => new Color(0.294f, 0.337f, 0.502f),
            };
        } else {
            Plugin.FLogger.LogError("Invalid bodyPartIndex!\n" + StackTraceUtility.ExtractStackTrace());
            return Color.white;
        }
    }

    /// <summary>
    /// Entry point that attaches every handler in this class; calling it twice would subscribe each
    /// handler twice.
    /// </summary>
    public static void ApplyHooks() {
        ApplyPlayerHooks();
        ApplyPlayerGraphicsHooks();
        ApplyRockHooks();
        ApplySSOracleHooks();
        ApplyRoomHooks();
    }

    private static void ApplyRockHooks() => On.Rock.HitSomething += Rock_HitSomething;

    /// <summary>
    /// A rock that was spat and first hits a creature stuns it here instead of running the normal
    /// rock hit.
    /// </summary>
    private static bool Rock_HitSomething(On.Rock.orig_HitSomething orig, Rock self, SharedPhysics.CollisionResult result, bool eu) {
        RockData rock = self.Frosted();

        // isSpit is cleared on every hit, so only the first contact after spitting counts; a spit
        // rock that hits terrain first behaves like any other rock.
        if (!(rock.isSpit && result.obj != null && result.obj is Creature)) {
            rock.isSpit = false;
            return orig(self, result, eu);
        }

        rock.isSpit = false;

        // The rock vibrates, drops to Free mode so it stops acting as a thrown weapon, and stuns
        // for 60 updates by default.
        self.vibrate = 20;
        self.ChangeMode(Weapon.Mode.Free);
        float stun = 60;

        // The stun doubles to 120 for cicadas, lantern mice and, with MoreSlugcats, yeeks when the
        // MMF increased-stuns option is on.
        if (ModManager.MMF && MoreSlugcats.MMF.cfgIncreaseStuns.Value && ((result.obj is Cicada or LanternMouse) || (ModManager.MSC && result.obj is MoreSlugcats.Yeek))) {
            stun = 120;
        }

        // The stun also doubles in MoreSlugcats arena sessions that have challenge metadata.
        if (ModManager.MSC && self.room.game.IsArenaSession && self.room.game.GetArenaGameSession.chMeta != null) {
            stun = 120;
        }

        (result.obj as Creature).Violence(self.firstChunk, self.firstChunk.vel * self.firstChunk.mass, result.chunk, result.onAppendagePos, Creature.DamageType.Blunt, 1.25f, stun);
        // The rock bounces back at half its speed, plus a random direction worth 10 to 40 percent
        // of its original speed.
        self.firstChunk.vel = self.firstChunk.vel * -0.5f + Custom.DegToVec(Random.value * 360f) * Mathf.Lerp(0.1f, 0.4f, Random.value) * self.firstChunk.vel.magnitude;
        self.room.PlaySound(SoundID.Rock_Hit_Creature, self.firstChunk);

        if (result.chunk != null) {
            // Spikes appear on the struck chunk's surface facing the collision point; a hit with
            // no chunk skips them.
            self.room.AddObject(new ExplosionSpikes(self.room, result.chunk.pos + Custom.DirVec(result.chunk.pos, result.collisionPoint) * result.chunk.rad, 5, 2f, 4f, 4.5f, 30f, new Color(1f, 1f, 1f, 0.5f)));
        }

        self.SetRandomSpin();

        return true;
    }

    private static void ApplyRoomHooks() => On.Room.Loaded += Room_Loaded;

    /// <summary>
    /// Adds the tutorial object only in Bestowed story games, after the room has loaded.
    /// </summary>
    private static void Room_Loaded(On.Room.orig_Loaded orig, Room self) {
        orig(self);

        if (self.game == null || !self.game.IsStorySession || self.game.GetStorySession.saveStateNumber != Enums.Bestowed) {
            return;
        }

        string name = self.abstractRoom?.name;

        // The tutorial spawns only in room CC_C05 on cycle 0, and the updateList check stops a
        // reload from adding a second copy.
        if (name == "CC_C05" && !self.updateList.Any(u => u is BestowedTutorial) && self.game.GetStorySession.saveState.cycleNumber == 0) {
            self.AddObject(new BestowedTutorial(self));
        }
    }

    private static void ApplySSOracleHooks() {
        On.SSOracleBehavior.SeePlayer += SSOracleBehavior_SeePlayer;
        On.SSOracleBehavior.NewAction += SSOracleBehavior_NewAction;
        On.SSOracleBehavior.Update += SSOracleBehavior_Update;
        On.SSOracleBehavior.SpecialEvent += SSOracleBehavior_SpecialEvent;
        On.SSOracleBehavior.PebblesConversation.AddEvents += PebblesConversation_AddEvents;
        On.SSOracleBehavior.ThrowOutBehavior.Update += ThrowOutBehavior_Update;
    }

    /// <summary>
    /// Extra per-update logic for the DM oracle in a Bestowed save: picking a pearl to read and
    /// running the scarf gift once it has begun.
    /// </summary>
    private static void SSOracleBehavior_Update(On.SSOracleBehavior.orig_Update orig, SSOracleBehavior self, bool eu) {
        orig(self, eu);

        if (self.oracle.ID != MoreSlugcatsEnums.OracleID.DM || self.oracle.room.game.GetStorySession.saveStateNumber != Enums.Bestowed) {
            return;
        }

        // This checks every object list in the room for a free data pearl to inspect, but only
        // during the Bestowed general action, once the player has the mark, with no pearl or
        // conversation in progress.
        var physical = self.oracle.room.physicalObjects;
        for (int i = 0; i < physical.Length; i++) {
            for (int j = 0; j < physical[i].Count; j++) {
                PhysicalObject obj = physical[i][j];

                bool isBestowedActionGeneral = self.action == Enums.DMOracle.Bestowed_DMActionGeneral;
                // Pebbles pearls qualify only when their colour is 0 or higher. Pearls already
                // read into orbits and objects talked about this session are skipped.
                if (self.inspectPearl is null && self.conversation is null
                    && obj is DataPearl && (obj as DataPearl).grabbedBy.Count == 0
                    && ((obj as DataPearl).AbstractPearl.dataPearlType != DataPearl.AbstractDataPearl.DataPearlType.PebblesPearl
                    || (self.oracle.ID == MoreSlugcatsEnums.OracleID.DM
                    && ((obj as DataPearl).AbstractPearl as PebblesPearl.AbstractPebblesPearl)?.color >= 0))
                    && !self.readDataPearlOrbits.Contains((obj as DataPearl).AbstractPearl)
                    && isBestowedActionGeneral 
                    && self.oracle.room.game.GetStorySession.saveState.deathPersistentSaveData.theMark
                    && !self.talkedAboutThisSession.Contains(obj.abstractPhysicalObject.ID)) {
                    self.inspectPearl = obj as DataPearl;

                    // break leaves only the inner list; once inspectPearl is set, its null check
                    // stops any pearl in later lists from matching.
                    break;
                }
            }
        }

        // Plugin.givingScarf is set by the "scarf" special event. killFac rises 0.025 per update,
        // so it passes 0.7 after 29 updates and passes 1 after 41.
        if (Plugin.givingScarf) {
            self.killFac += 0.025f;

            // At the end the shortcuts unlock and the flag clears, so the gift happens once per
            // event.
            if (self.killFac > 1f) {
                self.UnlockShortcuts();
                self.killFac = 0f;
                Plugin.givingScarf = false;
            } else if (self.killFac > 0.7f) {
                foreach (Player player in self.PlayersInRoom.Where(p => p.SlugCatClass == Enums.Bestowed && !p.Bestowed().hasScarf)) {
                    player.Bestowed().hasScarf = true;

                    // The graphics module is rebuilt so InitiateSprites allocates the scarf slots,
                    // and each camera swaps the old drawable for the new one.
                    IDrawable oldModule = player.graphicsModule;
                    player.DisposeGraphicsModule();
                    player.InitiateGraphicsModule();

                    for (int i = 0; i < self.oracle.room.game.cameras.Length; i++) {
                        self.oracle.room.game.cameras[i].ReplaceDrawable(oldModule, player.graphicsModule);
                    }
                }
            }
        }
    }

    /// <summary>
    /// In Bestowed games the oracle's first sighting of the player is redirected to the custom
    /// actions.
    /// </summary>
    private static void SSOracleBehavior_SeePlayer(On.SSOracleBehavior.orig_SeePlayer orig, SSOracleBehavior self) {
        if (self.oracle.room.game.StoryCharacter != Enums.Bestowed) {
            orig(self);
            return;
        }

        oracleBehavior = self;

        // The DM oracle always starts its general action, and the sleepover behaviour then decides
        // which greeting plays.
        if (self.oracle.ID == MoreSlugcatsEnums.OracleID.DM) {
            self.NewAction(Enums.DMOracle.Bestowed_DMActionGeneral);
        } else if (self.action != Enums.SSOracle.Bestowed_SSActionGeneral && self.oracle.room.game.GetStorySession.saveState.miscWorldSaveData.SSaiConversationsHad == 0) {
            if (self.timeSinceSeenPlayer < 0) self.timeSinceSeenPlayer = 0;
            self.movementBehavior = SSOracleBehavior.MovementBehavior.Talk;
            self.SlugcatEnterRoomReaction();
            oracleBehavior.NewAction(Enums.SSOracle.Bestowed_SSActionGeneral);
        } else {
            // After the meeting, the normal sighting runs and is then replaced by the slumber
            // party action.
            orig(self);
            self.NewAction(MoreSlugcatsEnums.SSOracleBehaviorAction.Pebbles_SlumberParty);
        }
    }

    /// <summary>
    /// Intercepts action changes so the Bestowed actions install their own sub-behaviours.
    /// </summary>
    private static void SSOracleBehavior_NewAction(On.SSOracleBehavior.orig_NewAction orig, SSOracleBehavior self, SSOracleBehavior.Action nextAction) {
        if (nextAction == Enums.DMOracle.Bestowed_DMActionGeneral) {
            // Returns early if the sleepover is already current. Otherwise a fresh
            // DMSleepoverBehavior is built each time, and its constructor replays the greeting
            // logic and bumps MetMoonTwice.
            if (self.currSubBehavior.ID == Enums.DMOracle.Bestowed_DMSlumberParty) return;
            self.inActionCounter = 0;
            self.action = nextAction;
            self.currSubBehavior.Deactivate();
            self.currSubBehavior = new DMSleepoverBehavior(self);
            self.currSubBehavior.Activate(self.action, nextAction);
            return;
        }
        // The SS meeting sub-behaviour is created once and kept in allSubBehaviors, so entering
        // the action again reuses the same instance.
        if (self.oracle.room.game.StoryCharacter == Enums.Bestowed) {
            if (self.action != Enums.SSOracle.Bestowed_SSActionGeneral && nextAction == Enums.SSOracle.Bestowed_SSActionGeneral) {
                if (self.currSubBehavior.ID == Enums.SSOracle.Bestowed_SSSubBehavGeneral) return;
                self.inActionCounter = 0;
                self.action = nextAction;
                var subBehavior = self.allSubBehaviors.FirstOrDefault(x => x.ID == Enums.SSOracle.Bestowed_SSSubBehavGeneral);

                if (subBehavior is null) {
                    subBehavior = new SSOracleMeetBestowed(self);
                    self.allSubBehaviors.Add(subBehavior);
                }

                self.currSubBehavior.Deactivate();
                subBehavior.Activate(self.action, nextAction);
                self.currSubBehavior = subBehavior;
                return;
            } else if (self.action != Enums.SSOracle.Bestowed_SSActionGeneral && nextAction == SSOracleBehavior.Action.ThrowOut_KillOnSight) {
                return;
            }
        }

        orig(self, nextAction);
    }

    /// <summary>
    /// The "scarf" event saves HasScarf at once, so Player_ctor restores the scarf on later loads,
    /// then locks the exits and starts the timed gift in SSOracleBehavior_Update.
    /// </summary>
    private static void SSOracleBehavior_SpecialEvent(On.SSOracleBehavior.orig_SpecialEvent orig, SSOracleBehavior self, string eventName) {
        orig(self, eventName);

        if (eventName == "scarf") {
            SlugBaseSaveData miscData = self.oracle.room.game.GetStorySession.saveState.miscWorldSaveData.GetSlugBaseData();
            miscData.Set("HasScarf", true);
            self.LockShortcuts();
            self.killFac = 0f;
            Plugin.givingScarf = true;
        }
    }

    /// <summary>
    /// Writes the SS first-meeting dialogue inline and loads the DM first meeting from a numbered
    /// file; every other conversation id goes to orig.
    /// </summary>
    private static void PebblesConversation_AddEvents(On.SSOracleBehavior.PebblesConversation.orig_AddEvents orig, SSOracleBehavior.PebblesConversation self) {
        if (self.owner.oracle.room.game.StoryCharacter != Enums.Bestowed) {
            orig(self);
            return;
        }

        // Each line after the opening pause waits 60 updates; the opening wait before the ellipsis
        // is 160.
        int longTextDelay = 60;
        var id = self.id;
        var events = self.events;

        if (id == Enums.SSOracle.Bestowed_SSConvoFirstMeet) {
            events.Add(new Conversation.WaitEvent(self, 160));
            events.Add(new Conversation.TextEvent(self, 0, self.Translate(".  .  ."), 0));
            events.Add(new Conversation.TextEvent(self, 0, self.Translate("A little animal, on the floor of my chamber. I think I know what you are looking for."), longTextDelay));
            events.Add(new Conversation.TextEvent(self, 0, self.Translate("You are looking for a gift for the holidays - without providing anything in return, I might add."), longTextDelay));
            events.Add(new Conversation.TextEvent(self, 0, self.Translate("Nevertheless, Looks to the Moon intructed me to provide you with something."), longTextDelay));
            events.Add(new Conversation.TextEvent(self, 0, self.Translate("I did not prepare a physical gift for you, but something much better. An answer for the cycle you wish to leave."), longTextDelay));
            events.Add(new Conversation.TextEvent(self, 0, self.Translate("Mind you, it is not a complete answer. You will have to search for options to shed your physical ties to this repeating pattern.<LINE>One example would be your selfishness. Think of this as your holiday journey of self-discovery."), longTextDelay));
            events.Add(new Conversation.TextEvent(self, 0, self.Translate("I will hear no complaints. I am not required to listen to them, as compared to you, I am, if you excuse me, godlike in comparison."), longTextDelay));
            events.Add(new Conversation.TextEvent(self, 0, self.Translate("Best of luck to you, little creature. I must resume my work. Be sure to visit Moon if you haven't already."), longTextDelay));
        } else if (id == Enums.DMOracle.Bestowed_DMConvoFirstMeet) {
            self.LoadEventsFromFile(1225, Enums.Bestowed, false, 0);
        } else {
            orig(self);
            return;
        }
    }

    /// <summary>
    /// Adds timed lines while the SS oracle is throwing a Bestowed player out.
    /// </summary>
    private static void ThrowOutBehavior_Update(On.SSOracleBehavior.ThrowOutBehavior.orig_Update orig, SSOracleBehavior.ThrowOutBehavior self) {
        orig(self);

        if (self.action != SSOracleBehavior.Action.ThrowOut_ThrowOut || self.oracle.room.game.GetStorySession.saveStateNumber != Enums.Bestowed) {
            return;
        }

        // A pearl under inspection ends the throw-out at once in favour of the slumber party.
        if (self.owner.inspectPearl != null) {
            self.owner.NewAction(MoreSlugcatsEnums.SSOracleBehaviorAction.Pebbles_SlumberParty);
        } else if (self.owner.throwOutCounter == 980) {
            self.dialogBox.messages.Clear();
            self.dialogBox.Interrupt(self.Translate("Please leave."), 60);
            self.dialogBox.NewMessage(self.Translate("This is not a request. I have important work to do."), 0);
        } else if (self.owner.throwOutCounter == 1530) {
            self.dialogBox.messages.Clear();
            self.dialogBox.Interrupt(self.Translate("Unfortunately, my operations are encoded with a restriction that prevents<LINE>me from carrying out violent actions during the holidays."), 0);
            self.dialogBox.NewMessage(self.Translate("Please do not take advantage of this. I do not have the patience for your continued presence here."), 0);
        } else if (self.owner.throwOutCounter == 2100) {
            self.dialogBox.messages.Clear();
            self.dialogBox.Interrupt(self.Translate("Did you not register what I've said to you?"), 60);
            self.dialogBox.NewMessage(self.Translate("LEAVE."), 0);
        } else if (self.owner.throwOutCounter == 2900) {
            self.dialogBox.messages.Clear();
            self.dialogBox.Interrupt(self.Translate("I'm returning to my work. Unless you have anything productive<LINE>for me, I have nothing further to say to you."), 0);
        } else if (self.owner.throwOutCounter == 3300) {
            self.owner.NewAction(MoreSlugcatsEnums.SSOracleBehaviorAction.Pebbles_SlumberParty);
        }
    }

    /// <summary>
    /// Sub-behaviour for the SS meeting: it locks the exits, grants the karma step, starts the
    /// conversation at update 100, and throws the player out at update 2400.
    /// </summary>
    public class SSOracleMeetBestowed : SSOracleBehavior.ConversationBehavior {
        public SSOracleMeetBestowed(SSOracleBehavior owner) : base(owner, Enums.SSOracle.Bestowed_SSSubBehavGeneral, Enums.SSOracle.Bestowed_SSConvoFirstMeet) {
            // getToWorking is set to 1 when the behaviour is built, and the oracle reacts to the
            // player entering.
            owner.getToWorking = 1f;
            owner.SlugcatEnterRoomReaction();
        }

        public override void Update() {
            base.Update();

            if (owner is null || oracle is null || player is null || player.room is null) {
                return;
            }

            // Shortcuts are locked every update of the general action, so the player cannot leave
            // before the throw-out.
            if (action == Enums.SSOracle.Bestowed_SSActionGeneral) {
                owner.LockShortcuts();

                // At update 100 of the general action, unless this conversation is already
                // running, several things happen. The karma cap rises one step (once: a meeting
                // played again after a death finds the ghost already saved), the
                // death-persistent data is saved, the karma meter flashes, sparks burst around
                // each player, and the conversation starts.
                if (inActionCounter == 100 && (owner.conversation == null || owner.conversation.id != this.convoID)) {
                    StoryGameSession session = (StoryGameSession)oracle.room.game.session;
                    if (!session.saveState.deathPersistentSaveData.ghostsTalkedTo.ContainsKey(Enums.PebblesDummyGhost)) {
                        session.saveState.IncreaseKarmaCapOneStep();
                        session.saveState.deathPersistentSaveData.ghostsTalkedTo.Add(Enums.PebblesDummyGhost, 2);
                    }
                    oracle.room.game.manager.rainWorld.progression.SaveDeathPersistentDataOfCurrentState(false, false);
                    foreach (RoomCamera camera in oracle.room.game.cameras) {
                        if (camera.hud.karmaMeter != null) {
                            camera.hud.karmaMeter.forceVisibleCounter = 80;
                            camera.hud.karmaMeter.UpdateGraphic();
                            camera.hud.karmaMeter.reinforceAnimation = 1;
                            session.AppendTimeOnCycleEnd(true);
                        }
                    }

                    foreach (Player player in owner.PlayersInRoom) {
                        for (int i = 0; i < 20; i++) {
                            oracle.room.AddObject(new Spark(player.mainBodyChunk.pos, Custom.RNV() * Random.value * 40f, new Color(1f, 1f, 1f), null, 30, 120));
                        }
                    }

                    oracle.room.game.GetStorySession.saveState.miscWorldSaveData.SSaiConversationsHad = 1;

                    owner.InitateConversation(convoID, this);
                    return;
                }

                // 2400 updates into the action the oracle begins throwing the player out, which
                // hands control to ThrowOutBehavior_Update.
                if (inActionCounter == 2400) {
                    owner.NewAction(SSOracleBehavior.Action.ThrowOut_ThrowOut);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Sub-behaviour for the DM oracle in Bestowed games: first meeting, second meeting, repeat
    /// greetings, and idle floating afterwards.
    /// </summary>
    public class DMSleepoverBehavior : SSOracleBehavior.ConversationBehavior {
        /// <summary>
        /// met mirrors the smPearlTagged save flag, which this behaviour uses to mark the first
        /// meeting as done. gravOn feeds the Gravity override and starts false.
        /// </summary>
        public bool holdPlayer, gravOn, met;


        /// <summary>
        /// Starts at -1 and is set to 0 the first time the idle branch runs; the value is exposed
        /// through LowGravity.
        /// </summary>
        public float lowGravity = -1f;
        public float lastGetToWork;
        public float tagTimer;

        /// <summary>
        /// The constructor picks which greeting to play, based on saved progress.
        /// </summary>
        public DMSleepoverBehavior(SSOracleBehavior owner) : base(owner, Enums.DMOracle.Bestowed_DMSlumberParty, Enums.DMOracle.Bestowed_DMConvoFirstMeet) {
            // If a conversation is already running it is destroyed and construction stops, so no
            // greeting plays and MetMoonTwice is left unchanged.
            if (this.owner.conversation is not null) {
                this.owner.conversation.Destroy();
                this.owner.conversation = null;
                return;
            }

            this.owner.TurnOffSSMusic(true);
            owner.getToWorking = 1f;
            // met is read from save data, so a first meeting finished in an earlier session is not
            // replayed.
            met = oracle.room.game.GetStorySession.saveState.miscWorldSaveData.smPearlTagged;
            var slugbaseData = oracle.room.game.GetStorySession.saveState.miscWorldSaveData.GetSlugBaseData();

            // MetMoonTwice counts visits after the second meeting. With a count above 0, or in
            // Expedition mode, one of five greetings is picked at 20 percent each. With a stored
            // count of 0, the longer welcome-back lines play. Either way the count goes up by one.
            // If the key is absent and met is set, the second meeting plays and the count starts
            // at 0. If neither holds, the first meeting runs from Update.
            if (slugbaseData.TryGet("MetMoonTwice", out int count) || oracle.room.game.rainWorld.ExpeditionMode) {
                if (count > 0 || oracle.room.game.rainWorld.ExpeditionMode) {
                    float rand = UnityEngine.Random.value;

                    if (rand < 0.2f) {
                        dialogBox.NewMessage(Translate("Hello, " + owner.NameForPlayer() + "."), 0);
                        dialogBox.NewMessage(Translate("It is good to see you again, even if I have nothing to give you."), 0);
                    } else if (rand < 0.4f) {
                        dialogBox.NewMessage(Translate("Hello again, " + owner.NameForPlayer() + "."), 0);
                        dialogBox.NewMessage(Translate("How have you been?"), 0);
                    } else if (rand < 0.6f) {
                        dialogBox.NewMessage(Translate("Ah... " + owner.NameForPlayer() + ", you're back!"), 0);
                    } else if (rand < 0.8f) {
                        dialogBox.NewMessage(Translate("Hello, " + owner.NameForPlayer() + ". You're here again."), 0);
                    } else {
                        dialogBox.NewMessage(Translate("Hello again, " + owner.NameForPlayer() + "."), 0);
                    }
                } else {
                    dialogBox.NewMessage(Translate("Welcome back friendly creature."), 0);
                    dialogBox.NewMessage(Translate("Did you visit Five Pebbles yet? I'll have to ask him."), 0);
                    dialogBox.NewMessage(Translate("Perhaps he gave you something immaterial - he has never been<LINE>one for crafting things that aren't purposed organisms."), 0);
                    dialogBox.NewMessage(Translate("Feel free to visit anytime you wish, little creature. I don't mind."), 0);
                }

                // When the key is absent (the Expedition case), count is left at 0, so the stored
                // value becomes 1; a stored 3 becomes 4.
                slugbaseData.Set("MetMoonTwice", count + 1);
            } else if (met) {
                this.convoID = Enums.DMOracle.Bestowed_DMConvoSecondMeet;
                owner.InitateConversation(this.convoID, this);
                // Storing 0 marks the second meeting as played, so the next construction takes the
                // welcome-back branch.
                slugbaseData.Set("MetMoonTwice", 0);
            }
        }

        public override void Activate(SSOracleBehavior.Action oldAction, SSOracleBehavior.Action newAction) {
            base.Activate(oldAction, newAction);
        }

        /// <summary>
        /// Leaving for kill-on-sight drops any conversation still running, so it does not continue
        /// after the oracle turns hostile.
        /// </summary>
        public override void NewAction(SSOracleBehavior.Action oldAction, SSOracleBehavior.Action newAction) {
            base.NewAction(oldAction, newAction);

            if (newAction == SSOracleBehavior.Action.ThrowOut_KillOnSight && owner.conversation != null) {
                this.owner.conversation.Destroy();
                this.owner.conversation = null;
            }
        }

        /// <summary>
        /// The three branches of Update are the first meeting (met false), a running second-meeting
        /// conversation, and idle behaviour for everything else.
        /// </summary>
        public override void Update() {
            base.Update();

            if (this.player is null) {
                return;
            }

            if (this.oracle.room.game.StoryCharacter == Enums.Bestowed && this.owner.action == Enums.DMOracle.Bestowed_DMActionGeneral && !met) {
                this.owner.LockShortcuts();
                this.owner.movementBehavior = SSOracleBehavior.MovementBehavior.KeepDistance;

                // At update 80 the first-meeting conversation starts, unless that same
                // conversation is already running.
                if (this.inActionCounter == 80 && (this.owner.conversation == null || this.owner.conversation.id != Enums.DMOracle.Bestowed_DMConvoFirstMeet)) {
                    this.owner.InitateConversation(Enums.DMOracle.Bestowed_DMConvoFirstMeet, this);
                }

                // After update 80, the meeting ends once no conversation remains or the
                // first-meeting conversation is slated for deletion. The exits then unlock, and
                // met and smPearlTagged are both set true.
                if (this.inActionCounter > 80 && (this.owner.conversation == null || (this.owner.conversation != null && this.owner.conversation.id == Enums.DMOracle.Bestowed_DMConvoFirstMeet && this.owner.conversation.slatedForDeletion))) {
                    this.owner.UnlockShortcuts();
                    this.owner.conversation = null;
                    this.owner.getToWorking = 1f;
                    this.met = this.oracle.room.game.GetStorySession.saveState.miscWorldSaveData.smPearlTagged = true;
                }
            } else if (this.oracle.room.game.StoryCharacter == Enums.Bestowed && this.owner.action == Enums.DMOracle.Bestowed_DMActionGeneral && this.owner.conversation?.id == Enums.DMOracle.Bestowed_DMConvoSecondMeet) {
                this.owner.LockShortcuts();
                this.owner.movementBehavior = SSOracleBehavior.MovementBehavior.KeepDistance;

                if (this.inActionCounter > 80 && (this.owner.conversation == null || (this.owner.conversation != null && this.owner.conversation.slatedForDeletion))) {
                    this.owner.UnlockShortcuts();
                    this.owner.conversation = null;
                    this.owner.getToWorking = 1f;
                    this.met = this.oracle.room.game.GetStorySession.saveState.miscWorldSaveData.smPearlTagged = true;
                }
            } else {
                // tagTimer counts down while a pearl is being inspected, and killFac follows it as
                // a 0 to 1 glow: 60 remaining gives 0.5.
                if (this.tagTimer > 0f && this.owner.inspectPearl != null) {
                    this.owner.killFac = Mathf.Clamp(this.tagTimer / 120f, 0f, 1f);
                    this.tagTimer--;

                    if (this.tagTimer <= 0f) {
                        // When the timer runs out, sparks burst from the pearl, a boom plays at a
                        // random pitch between 0.5 and 1, and the glow resets.
                        for (int i = 0; i < 20; i++) {
                            this.oracle.room.AddObject(new Spark(this.owner.inspectPearl.firstChunk.pos, Custom.RNV() * Random.value * 40f, new Color(1f, 1f, 1f), null, 30, 120));
                        }

                        this.oracle.room.PlaySound(SoundID.SS_AI_Give_The_Mark_Boom, this.owner.inspectPearl.firstChunk.pos, 1f, 0.5f + Random.value * 0.5f);
                        this.owner.killFac = 0f;
                    }
                }

                // While holding, the player's speed is damped by up to 5 percent per update over
                // the first 30 updates of the action, and the player is pulled toward
                // HoldPlayerPos.
                if (this.holdPlayer && this.player.room == this.oracle.room) {
                    this.player.mainBodyChunk.vel *= Custom.LerpMap(this.inActionCounter, 0f, 30f, 1f, 0.95f);
                    this.player.bodyChunks[1].vel *= Custom.LerpMap(this.inActionCounter, 0f, 30f, 1f, 0.95f);
                    // The pull grows from 2.5 to 7 between 30 and 150 units of distance, blended
                    // with 0.5 by room gravity, ramps in over the first 10 updates, and fades to
                    // nothing within 30 units of the target.
                    this.player.mainBodyChunk.vel += Custom.DirVec(this.player.mainBodyChunk.pos, HoldPlayerPos) * Mathf.Lerp(0.5f, Custom.LerpMap(Vector2.Distance(this.player.mainBodyChunk.pos, HoldPlayerPos), 30f, 150f, 2.5f, 7f), this.oracle.room.gravity) * Mathf.InverseLerp(0f, 10f, this.inActionCounter) * Mathf.InverseLerp(0f, 30f, Vector2.Distance(this.player.mainBodyChunk.pos, HoldPlayerPos));
                } else {
                    // When not holding, the oracle keeps working and its destination is reset to
                    // its own position, so it stays where it is.
                    this.owner.getToWorking = 1f;

                    if (this.lowGravity < 0f) {
                        this.lowGravity = 0f;
                    }

                    this.owner.SetNewDestination(this.oracle.firstChunk.pos);
                }
            }
        }

        /// <summary>
        /// A fixed room point, (668, 268), that bobs 4 units up and down over a 70-update period.
        /// </summary>
        private Vector2 HoldPlayerPos {
            get {
                return new Vector2(668f, 268f + Mathf.Sin(this.inActionCounter / 70f * Mathf.PI * 2f) * 4f);
            }
        }

        /// <summary>
        /// The oracle's gravity follows gravOn, which this class never sets, so it stays false
        /// unless other code changes it.
        /// </summary>
        public override bool Gravity {
            
            get {
                return this.gravOn;
            }
        }

        /// <summary>
        /// Reports lowGravity as it stands: -1 until the idle branch first runs, then 0.
        /// </summary>
        public override float LowGravity {

            get {
                return this.lowGravity;
            }
        }
    }
}
