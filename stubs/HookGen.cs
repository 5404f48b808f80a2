// Stand-in for MonoMod HookGen's generated On.* hooks, for the game methods the mod hooks.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace On
{
    /// <summary>The hooks added to one game method: each wraps the ones before it, so the last added runs outermost and the method's own body is the innermost orig.</summary>
    public sealed class HookList<TOrig, THook> where TOrig : Delegate where THook : Delegate
    {
        /// <summary>
        /// Unlike MonoMod HookGen, where adding to an On event detours the game method at once for
        /// every caller, a hook here runs only when a stub method sends its body through Chain, and
        /// Chain copies the list first, so hooks added or removed during a call apply from the next
        /// call.
        /// </summary>
        readonly List<THook> hooks = new();
        readonly Func<THook, TOrig, TOrig> wrap;
        public HookList(Func<THook, TOrig, TOrig> wrap) { this.wrap = wrap; }
        public void Add(THook hook) => hooks.Add(hook);
        public void Remove(THook hook) => hooks.Remove(hook);
        /// <summary>
        /// Each hook wraps the delegate built so far, so with hooks A then B added, B gets A's
        /// wrapper as orig and A gets the body; with no hooks, the body itself comes back.
        /// </summary>
        public TOrig Chain(TOrig body) { foreach (var hook in hooks.ToArray()) body = wrap(hook, body); return body; }
    }

    public static class RainWorld
    {
        public delegate void orig_OnModsInit(global::RainWorld self);
        public delegate void hook_OnModsInit(orig_OnModsInit orig, global::RainWorld self);
        internal static readonly HookList<orig_OnModsInit, hook_OnModsInit> _OnModsInit = new((h, o) => s => h(o, s));
        public static event hook_OnModsInit OnModsInit { add => _OnModsInit.Add(value); remove => _OnModsInit.Remove(value); }
    }

    public static class Player
    {
        public delegate void orig_ctor(global::Player self, global::AbstractCreature abstractCreature, global::World world);
        public delegate void hook_ctor(orig_ctor orig, global::Player self, global::AbstractCreature abstractCreature, global::World world);
        internal static readonly HookList<orig_ctor, hook_ctor> _ctor = new((h, o) => (s, a, w) => h(o, s, a, w));
        public static event hook_ctor ctor { add => _ctor.Add(value); remove => _ctor.Remove(value); }

        public delegate void orig_Update(global::Player self, bool eu);
        public delegate void hook_Update(orig_Update orig, global::Player self, bool eu);
        internal static readonly HookList<orig_Update, hook_Update> _Update = new((h, o) => (s, eu) => h(o, s, eu));
        public static event hook_Update Update { add => _Update.Add(value); remove => _Update.Remove(value); }

        public delegate void orig_GrabUpdate(global::Player self, bool eu);
        public delegate void hook_GrabUpdate(orig_GrabUpdate orig, global::Player self, bool eu);
        internal static readonly HookList<orig_GrabUpdate, hook_GrabUpdate> _GrabUpdate = new((h, o) => (s, eu) => h(o, s, eu));
        public static event hook_GrabUpdate GrabUpdate { add => _GrabUpdate.Add(value); remove => _GrabUpdate.Remove(value); }

        public delegate void orig_Regurgitate(global::Player self);
        public delegate void hook_Regurgitate(orig_Regurgitate orig, global::Player self);
        internal static readonly HookList<orig_Regurgitate, hook_Regurgitate> _Regurgitate = new((h, o) => s => h(o, s));
        public static event hook_Regurgitate Regurgitate { add => _Regurgitate.Add(value); remove => _Regurgitate.Remove(value); }
    }

    public static class PlayerGraphics
    {
        public delegate void orig_ctor(global::PlayerGraphics self, global::PhysicalObject ow);
        public delegate void hook_ctor(orig_ctor orig, global::PlayerGraphics self, global::PhysicalObject ow);
        internal static readonly HookList<orig_ctor, hook_ctor> _ctor = new((h, o) => (s, ow) => h(o, s, ow));
        public static event hook_ctor ctor { add => _ctor.Add(value); remove => _ctor.Remove(value); }

        public delegate void orig_InitiateSprites(global::PlayerGraphics self, global::RoomCamera.SpriteLeaser sLeaser, global::RoomCamera rCam);
        public delegate void hook_InitiateSprites(orig_InitiateSprites orig, global::PlayerGraphics self, global::RoomCamera.SpriteLeaser sLeaser, global::RoomCamera rCam);
        internal static readonly HookList<orig_InitiateSprites, hook_InitiateSprites> _InitiateSprites = new((h, o) => (s, l, c) => h(o, s, l, c));
        public static event hook_InitiateSprites InitiateSprites { add => _InitiateSprites.Add(value); remove => _InitiateSprites.Remove(value); }

        public delegate void orig_AddToContainer(global::PlayerGraphics self, global::RoomCamera.SpriteLeaser sLeaser, global::RoomCamera rCam, FContainer newContatiner);
        public delegate void hook_AddToContainer(orig_AddToContainer orig, global::PlayerGraphics self, global::RoomCamera.SpriteLeaser sLeaser, global::RoomCamera rCam, FContainer newContatiner);
        internal static readonly HookList<orig_AddToContainer, hook_AddToContainer> _AddToContainer = new((h, o) => (s, l, c, n) => h(o, s, l, c, n));
        public static event hook_AddToContainer AddToContainer { add => _AddToContainer.Add(value); remove => _AddToContainer.Remove(value); }

        public delegate void orig_ApplyPalette(global::PlayerGraphics self, global::RoomCamera.SpriteLeaser sLeaser, global::RoomCamera rCam, global::RoomPalette palette);
        public delegate void hook_ApplyPalette(orig_ApplyPalette orig, global::PlayerGraphics self, global::RoomCamera.SpriteLeaser sLeaser, global::RoomCamera rCam, global::RoomPalette palette);
        internal static readonly HookList<orig_ApplyPalette, hook_ApplyPalette> _ApplyPalette = new((h, o) => (s, l, c, p) => h(o, s, l, c, p));
        public static event hook_ApplyPalette ApplyPalette { add => _ApplyPalette.Add(value); remove => _ApplyPalette.Remove(value); }

        public delegate void orig_DrawSprites(global::PlayerGraphics self, global::RoomCamera.SpriteLeaser sLeaser, global::RoomCamera rCam, float timeStacker, Vector2 camPos);
        public delegate void hook_DrawSprites(orig_DrawSprites orig, global::PlayerGraphics self, global::RoomCamera.SpriteLeaser sLeaser, global::RoomCamera rCam, float timeStacker, Vector2 camPos);
        internal static readonly HookList<orig_DrawSprites, hook_DrawSprites> _DrawSprites = new((h, o) => (s, l, c, t, p) => h(o, s, l, c, t, p));
        public static event hook_DrawSprites DrawSprites { add => _DrawSprites.Add(value); remove => _DrawSprites.Remove(value); }

        public delegate Color orig_JollyUniqueColorMenu(global::SlugcatStats.Name slugName, global::SlugcatStats.Name reference, int playerNumber);
        public delegate Color hook_JollyUniqueColorMenu(orig_JollyUniqueColorMenu orig, global::SlugcatStats.Name slugName, global::SlugcatStats.Name reference, int playerNumber);
        internal static readonly HookList<orig_JollyUniqueColorMenu, hook_JollyUniqueColorMenu> _JollyUniqueColorMenu = new((h, o) => (s, r, n) => h(o, s, r, n));
        public static event hook_JollyUniqueColorMenu JollyUniqueColorMenu { add => _JollyUniqueColorMenu.Add(value); remove => _JollyUniqueColorMenu.Remove(value); }

        public delegate void orig_LoadJollyColorsFromOptions(int playerNumber);
        public delegate void hook_LoadJollyColorsFromOptions(orig_LoadJollyColorsFromOptions orig, int playerNumber);
        internal static readonly HookList<orig_LoadJollyColorsFromOptions, hook_LoadJollyColorsFromOptions> _LoadJollyColorsFromOptions = new((h, o) => n => h(o, n));
        public static event hook_LoadJollyColorsFromOptions LoadJollyColorsFromOptions { add => _LoadJollyColorsFromOptions.Add(value); remove => _LoadJollyColorsFromOptions.Remove(value); }

        public delegate void orig_PopulateJollyColorArray(global::SlugcatStats.Name reference);
        public delegate void hook_PopulateJollyColorArray(orig_PopulateJollyColorArray orig, global::SlugcatStats.Name reference);
        internal static readonly HookList<orig_PopulateJollyColorArray, hook_PopulateJollyColorArray> _PopulateJollyColorArray = new((h, o) => r => h(o, r));
        public static event hook_PopulateJollyColorArray PopulateJollyColorArray { add => _PopulateJollyColorArray.Add(value); remove => _PopulateJollyColorArray.Remove(value); }
    }

    public static class Rock
    {
        public delegate bool orig_HitSomething(global::Rock self, global::SharedPhysics.CollisionResult result, bool eu);
        public delegate bool hook_HitSomething(orig_HitSomething orig, global::Rock self, global::SharedPhysics.CollisionResult result, bool eu);
        internal static readonly HookList<orig_HitSomething, hook_HitSomething> _HitSomething = new((h, o) => (s, r, eu) => h(o, s, r, eu));
        public static event hook_HitSomething HitSomething { add => _HitSomething.Add(value); remove => _HitSomething.Remove(value); }
    }

    public static class Room
    {
        public delegate void orig_Loaded(global::Room self);
        public delegate void hook_Loaded(orig_Loaded orig, global::Room self);
        internal static readonly HookList<orig_Loaded, hook_Loaded> _Loaded = new((h, o) => s => h(o, s));
        public static event hook_Loaded Loaded { add => _Loaded.Add(value); remove => _Loaded.Remove(value); }
    }

    public static class SSOracleBehavior
    {
        public delegate void orig_SeePlayer(global::SSOracleBehavior self);
        public delegate void hook_SeePlayer(orig_SeePlayer orig, global::SSOracleBehavior self);
        internal static readonly HookList<orig_SeePlayer, hook_SeePlayer> _SeePlayer = new((h, o) => s => h(o, s));
        public static event hook_SeePlayer SeePlayer { add => _SeePlayer.Add(value); remove => _SeePlayer.Remove(value); }

        public delegate void orig_NewAction(global::SSOracleBehavior self, global::SSOracleBehavior.Action nextAction);
        public delegate void hook_NewAction(orig_NewAction orig, global::SSOracleBehavior self, global::SSOracleBehavior.Action nextAction);
        internal static readonly HookList<orig_NewAction, hook_NewAction> _NewAction = new((h, o) => (s, a) => h(o, s, a));
        public static event hook_NewAction NewAction { add => _NewAction.Add(value); remove => _NewAction.Remove(value); }

        public delegate void orig_Update(global::SSOracleBehavior self, bool eu);
        public delegate void hook_Update(orig_Update orig, global::SSOracleBehavior self, bool eu);
        internal static readonly HookList<orig_Update, hook_Update> _Update = new((h, o) => (s, eu) => h(o, s, eu));
        public static event hook_Update Update { add => _Update.Add(value); remove => _Update.Remove(value); }

        public delegate void orig_SpecialEvent(global::SSOracleBehavior self, string eventName);
        public delegate void hook_SpecialEvent(orig_SpecialEvent orig, global::SSOracleBehavior self, string eventName);
        internal static readonly HookList<orig_SpecialEvent, hook_SpecialEvent> _SpecialEvent = new((h, o) => (s, e) => h(o, s, e));
        public static event hook_SpecialEvent SpecialEvent { add => _SpecialEvent.Add(value); remove => _SpecialEvent.Remove(value); }

        public static class PebblesConversation
        {
            public delegate void orig_AddEvents(global::SSOracleBehavior.PebblesConversation self);
            public delegate void hook_AddEvents(orig_AddEvents orig, global::SSOracleBehavior.PebblesConversation self);
            internal static readonly HookList<orig_AddEvents, hook_AddEvents> _AddEvents = new((h, o) => s => h(o, s));
            public static event hook_AddEvents AddEvents { add => _AddEvents.Add(value); remove => _AddEvents.Remove(value); }
        }

        public static class ThrowOutBehavior
        {
            public delegate void orig_Update(global::SSOracleBehavior.ThrowOutBehavior self);
            public delegate void hook_Update(orig_Update orig, global::SSOracleBehavior.ThrowOutBehavior self);
            internal static readonly HookList<orig_Update, hook_Update> _Update = new((h, o) => s => h(o, s));
            public static event hook_Update Update { add => _Update.Add(value); remove => _Update.Remove(value); }
        }
    }
}
