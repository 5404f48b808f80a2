/*
 * Declares the extensible enum values the mod uses: a slugcat name, a ghost ID, oracle
 * conversation, action and sub-behaviour IDs, and the player color slots that RegisterValues fills
 * in. Per-player and per-rock data are attached through ConditionalWeakTables keyed on the game
 * objects, created lazily on first access and kept only as long as the object. BestowedPlayerData
 * holds sprite indices, resolved colors and a tail atlas recolored from a shared texture.
 * SetupColors should run before LoadTailAtlas, since the atlas uses StripesColor.
 */
using System;
using System.Runtime.CompilerServices;
using SlugBase.DataTypes;
using UnityEngine;

namespace Frosted;

public static class Enums
    {
        /// <summary>
        /// The color slots stay null until this runs, and GetColor called on a null slot throws a
        /// NullReferenceException.
        /// </summary>
        public static void RegisterValues() {
            Color.Body = new SlugBase.DataTypes.PlayerColor("Body");
            Color.Eyes = new SlugBase.DataTypes.PlayerColor("Eyes");
            Color.TailStripes = new SlugBase.DataTypes.PlayerColor("Tail Stripes");
            Color.Gloves = new SlugBase.DataTypes.PlayerColor("Gloves");
            Color.Scarf = new SlugBase.DataTypes.PlayerColor("Scarf");
            Color.ScarfStripes = new SlugBase.DataTypes.PlayerColor("Scarf Stripes");
        }

    /// <summary>
    /// Passes false for registration, unlike the IDs below, which pass true.
    /// </summary>
    public static readonly SlugcatStats.Name Bestowed = new SlugcatStats.Name("Bestowed", false);
    public static readonly string BestowedStr = "Bestowed";

        public static GhostWorldPresence.GhostID PebblesDummyGhost = new GhostWorldPresence.GhostID("PebblesDummyGhost", true);


        public static class SSOracle
        {
            public static Conversation.ID Bestowed_SSConvoFirstMeet = new Conversation.ID("Bestowed_SSConvoFirstMeet", true);
            public static Conversation.ID Bestowed_SSConvoDrone = new Conversation.ID("Bestowed_SSConvoDrone", true);

            public static SSOracleBehavior.Action Bestowed_SSActionGeneral = new SSOracleBehavior.Action("Bestowed_SSActionGeneral", true);
            public static SSOracleBehavior.Action Bestowed_SSActionTriggered = new SSOracleBehavior.Action("Bestowed_SSActionTriggered", true);
            public static SSOracleBehavior.Action Bestowed_SSActionGetOut = new SSOracleBehavior.Action("Bestowed_SSActionGetOut", true);

            public static SSOracleBehavior.SubBehavior.SubBehavID Bestowed_SSSubBehavGeneral = new SSOracleBehavior.SubBehavior.SubBehavID("Bestowed_SSSubBehavGeneral", true);
        }

        public static class DMOracle
        {
            public static Conversation.ID Bestowed_DMConvoFirstMeet = new Conversation.ID("Bestowed_DMConvoFirstMeet", true);
            public static Conversation.ID Bestowed_DMConvoSecondMeet = new Conversation.ID("Bestowed_DMConvoSecondMeet", true);

            public static SSOracleBehavior.Action Bestowed_DMActionGeneral = new SSOracleBehavior.Action("Bestowed_DMActionGeneral", true);
            public static SSOracleBehavior.SubBehavior.SubBehavID Bestowed_DMSlumberParty = new SSOracleBehavior.SubBehavior.SubBehavID("Bestowed_DMSlumberParty", true);
        }

        public static class Color
        {
            public static PlayerColor Body;
            public static PlayerColor Eyes;
            public static PlayerColor TailStripes;
            public static PlayerColor Gloves;
            public static PlayerColor Scarf;
            public static PlayerColor ScarfStripes;
        }
    }

    public class BestowedPlayerData
    {
        public WeakReference<Player> playerRef;
        public readonly bool IsBestowed;

        public FAtlas TailAtlas;
        public int tailStripesSprite;
        public int scarfStripeSprite;
        public int scarfSprite;
        public int gloveSpriteA;
        public int gloveSpriteB;
        public int terrainGloveSpriteA;
        public int terrainGloveSpriteB;

        public Color BodyColor;
        public Color EyesColor;
        public Color StripesColor;
        public Color GlovesColor;
        public Color ScarfColor;
        public Color ScarfStripesColor;

        /// <summary>
        /// Six nullable entries, one for each of the six color slots. They stay null until
        /// something assigns them.
        /// </summary>
        public Color?[] jollyColors = new Color?[6];

        public bool hasScarf = false;

        public BestowedPlayerData(Player player)
        {
            // Fixed at construction from the slugcat name, so the data keeps this value for the
            // player's lifetime.
            IsBestowed = player.slugcatStats.name == Enums.Bestowed;
            // Held weakly so this data, stored in the table below, does not itself keep the player
            // alive.
            playerRef = new WeakReference<Player>(player);
        }

        public void LoadTailAtlas() {
            // Works on a fresh ARGB32 copy without mipmaps, so recoloring leaves
            // Plugin.TailTexture unchanged.
            var tex = new Texture2D(Plugin.TailTexture.width, Plugin.TailTexture.height, TextureFormat.ARGB32, false);
            Graphics.CopyTexture(Plugin.TailTexture, tex);
            // Uses StripesColor, which is the default Color until SetupColors has assigned it.
            Plugin.MapTextureColor(tex, 255, StripesColor, false);
            if (playerRef.TryGetTarget(out var p)) {
                // The player number, Time.time and a random value are joined into the name, so
                // repeated loads get distinct atlas names. If the player is gone, no atlas is
                // loaded and TailAtlas keeps its previous value.
                TailAtlas = Futile.atlasManager.LoadAtlasFromTexture("bestowedtailtexture_" + p.playerState.playerNumber + Time.time + UnityEngine.Random.value, tex, false);
            }
        }

        public void SetupColors(PlayerGraphics pg)
        {
            // When a slot yields null, each color falls back to its own fixed hex default.
            BodyColor = pg.GetColor(Enums.Color.Body) ?? RWCustom.Custom.hexToColor("2F4884");
            EyesColor = pg.GetColor(Enums.Color.Eyes) ?? RWCustom.Custom.hexToColor("BDD1FF");
            StripesColor = pg.GetColor(Enums.Color.TailStripes) ?? RWCustom.Custom.hexToColor("6393FF");
            GlovesColor = pg.GetColor(Enums.Color.Gloves) ?? RWCustom.Custom.hexToColor("FF8220");
            ScarfColor = pg.GetColor(Enums.Color.Scarf) ?? RWCustom.Custom.hexToColor("FF8220");
            ScarfStripesColor = pg.GetColor(Enums.Color.ScarfStripes) ?? RWCustom.Custom.hexToColor("00E9FF");
        }
    }

    public static class PlayerExtension
    {
        private static readonly ConditionalWeakTable<Player, BestowedPlayerData> cwt = new();

        /// <summary>
        /// GetValue builds the data on the first call for a player and returns that same instance
        /// on every later call.
        /// </summary>
        public static BestowedPlayerData Bestowed(this Player player) => cwt.GetValue(player, (_) => new BestowedPlayerData(player));

        /// <summary>
        /// Creates the data even for players who are not Bestowed and returns them through the out
        /// parameter.
        /// </summary>
        public static bool IsBestowed(this Player player, out BestowedPlayerData Bestowed)
        {
            Bestowed = player.Bestowed();
            return Bestowed.IsBestowed;
        }

        /// <summary>
        /// Forwards to SlugBase's PlayerColor lookup. A null result is what lets SetupColors apply
        /// its defaults.
        /// </summary>
        public static Color? GetColor(this PlayerGraphics pg, PlayerColor color) => color.GetColor(pg);
    }

    public class RockData
    {
        /// <summary>
        /// Set when the rock is spat; Rock_HitSomething clears it on the next hit.
        /// </summary>
        public bool isSpit;
    }

    public static class RockExtension
    {
        private static readonly ConditionalWeakTable<Rock, RockData> cwt = new();

        /// <summary>
        /// Attaches a RockData on first access, so isSpit starts false for every rock.
        /// </summary>
        public static RockData Frosted(this Rock rock) => cwt.GetValue(rock, (_) => new RockData());
    }
