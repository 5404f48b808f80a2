// Stand-in for Rain World itself: the oracles, their behaviour and sub-behaviours, conversations, the dialog box and data pearls, plain.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class DataPearl : PhysicalObject
{
    public class AbstractDataPearl : AbstractPhysicalObject
    {
        public class DataPearlType : ExtEnum<DataPearlType>
        {
            public DataPearlType(string value, bool register = false) : base(value, register) { }
            public static readonly DataPearlType Misc = new("Misc", true), PebblesPearl = new("PebblesPearl", true);
        }
        public DataPearlType dataPearlType;
        public AbstractDataPearl(World world, AbstractObjectType objType, PhysicalObject realizedObject, WorldCoordinate pos, EntityID ID, DataPearlType dataPearlType) : base(world, objType, realizedObject, pos, ID) { this.dataPearlType = dataPearlType; }
    }
    public AbstractDataPearl AbstractPearl => abstractPhysicalObject as AbstractDataPearl;
    public DataPearl(AbstractPhysicalObject abstractPhysicalObject, World world) : base(abstractPhysicalObject) { bodyChunks = new[] { new BodyChunk(this, 4f, 0.05f) }; }
}

public class PebblesPearl : DataPearl
{
    public class AbstractPebblesPearl : AbstractDataPearl
    {
        public int color;
        public AbstractPebblesPearl(World world, PhysicalObject realizedObject, WorldCoordinate pos, EntityID ID, int color) : base(world, AbstractObjectType.PebblesPearl, realizedObject, pos, ID, DataPearlType.PebblesPearl) { this.color = color; }
    }
    public PebblesPearl(AbstractPhysicalObject abstractPhysicalObject, World world) : base(abstractPhysicalObject, world) { }
}

public class Oracle : PhysicalObject
{
    public class OracleID : ExtEnum<OracleID>
    {
        public OracleID(string value, bool register = false) : base(value, register) { }
        public static readonly OracleID SS = new("SS", true);
    }
    public OracleID ID;
    public SSOracleBehavior oracleBehavior;
    /// <summary>The oracle of the room: Looks to the Moon's in DM_AI, Five Pebbles' elsewhere.</summary>
    public Oracle(AbstractPhysicalObject abstractPhysicalObject, Room room) : base(abstractPhysicalObject)
    {
        this.room = room;
        bodyChunks = new[] { new BodyChunk(this, 6f, 1f), new BodyChunk(this, 6f, 1f) };
        ID = room.abstractRoom.name == "DM_AI" ? MoreSlugcats.MoreSlugcatsEnums.OracleID.DM : OracleID.SS;
        oracleBehavior = new SSOracleBehavior(this);
    }
    public override void Update(bool eu) { base.Update(eu); oracleBehavior.Update(eu); }
}

public class DialogBox
{
    public class Message { public string text; public int linger; public Message(string text, int linger) { this.text = text; this.linger = linger; } }
    public List<Message> messages = new();
    /// <summary>Every message as it came on screen, in order.</summary>
    public List<string> shownMessages = new();
    int showCounter;
    public void NewMessage(string text, int extraLinger) { messages.Add(new Message(text, extraLinger)); if (messages.Count == 1) Show(); }
    public void Interrupt(string text, int extraLinger) { messages.Clear(); NewMessage(text, extraLinger); }
    void Show() { showCounter = 0; shownMessages.Add(messages[0].text); }
    /// <summary>A message stays for its length plus its linger, then the next one shows.</summary>
    public void Update()
    {
        if (messages.Count == 0 || ++showCounter < 20 + messages[0].text.Length + messages[0].linger) return;
        messages.RemoveAt(0);
        if (messages.Count > 0) Show();
    }
}

public abstract class Conversation
{
    public interface IOwnAConversation { RainWorld rainWorld { get; } void SpecialEvent(string eventName); }
    public class ID : ExtEnum<ID> { public ID(string value, bool register = false) : base(value, register) { } }

    public abstract class DialogueEvent
    {
        public Conversation owner;
        public int initialWait;
        public bool activated;
        protected DialogueEvent(Conversation owner, int initialWait) { this.owner = owner; this.initialWait = initialWait; }
        public virtual void Activate() { }
        public virtual bool IsOver => true;
        /// <summary>Waits its initial wait, then acts once.</summary>
        public void Update() { if (initialWait > 0) initialWait--; else if (!activated) { activated = true; Activate(); } }
    }
    public class TextEvent : DialogueEvent
    {
        public string text;
        public int textLinger;
        DialogBox.Message message;
        public TextEvent(Conversation owner, int initialWait, string text, int textLinger) : base(owner, initialWait) { this.text = text; this.textLinger = textLinger; }
        public override void Activate() { owner.dialogBox.NewMessage(text, textLinger); message = owner.dialogBox.messages.Last(); }
        public override bool IsOver => activated && !owner.dialogBox.messages.Contains(message);
    }
    public class WaitEvent : DialogueEvent { public WaitEvent(Conversation owner, int initialWait) : base(owner, initialWait) { } public override bool IsOver => activated; }
    public class SpecialEvent : DialogueEvent
    {
        public string eventName;
        public SpecialEvent(Conversation owner, int initialWait, string eventName) : base(owner, initialWait) { this.eventName = eventName; }
        public override void Activate() => owner.interfaceOwner.SpecialEvent(eventName);
    }

    public ID id;
    public List<DialogueEvent> events = new();
    public DialogBox dialogBox;
    public IOwnAConversation interfaceOwner;
    public bool slatedForDeletion;
    protected Conversation(IOwnAConversation interfaceOwner, ID id, DialogBox dialogBox) { this.interfaceOwner = interfaceOwner; this.id = id; this.dialogBox = dialogBox; }
    public string Translate(string s) => interfaceOwner.rainWorld.inGameTranslator.Translate(s);
    public void Destroy() => slatedForDeletion = true;
    /// <summary>Plays the events one at a time, in order; after the last, the conversation is over.</summary>
    public void Update()
    {
        if (events.Count == 0) { Destroy(); return; }
        events[0].Update();
        if (events[0].activated && events[0].IsOver) events.RemoveAt(0);
    }
    /// <summary>Reads text/text_eng/N.txt: a header line, then one event a line; "SPECEVENT : name" raises that special event.</summary>
    public void LoadEventsFromFile(int fileName, SlugcatStats.Name saveFile, bool oneRandomLine, int randomSeed)
    {
        // This always reads the English folder as plain text and ignores oneRandomLine and
        // randomSeed, while the game reads the folder of its current language and picks one random
        // line when oneRandomLine is set.
        foreach (var line in File.ReadAllLines(AssetManager.ResolveFilePath("text/text_eng/" + fileName + ".txt")).Skip(1).Where(l => l.Trim().Length > 0))
            events.Add(line.StartsWith("SPECEVENT : ") ? new SpecialEvent(this, 0, line.Substring(12).Trim()) : new TextEvent(this, 0, line, 0));
    }
}

public class SSOracleBehavior : Conversation.IOwnAConversation
{
    public class Action : ExtEnum<Action>
    {
        public Action(string value, bool register = false) : base(value, register) { }
        public static readonly Action General_Idle = new("General_Idle", true), ThrowOut_ThrowOut = new("ThrowOut_ThrowOut", true), ThrowOut_KillOnSight = new("ThrowOut_KillOnSight", true);
    }
    public class MovementBehavior : ExtEnum<MovementBehavior>
    {
        public MovementBehavior(string value, bool register = false) : base(value, register) { }
        public static readonly MovementBehavior Idle = new("Idle", true), KeepDistance = new("KeepDistance", true), Talk = new("Talk", true);
    }

    public abstract class SubBehavior
    {
        public class SubBehavID : ExtEnum<SubBehavID>
        {
            public SubBehavID(string value, bool register = false) : base(value, register) { }
            public static readonly SubBehavID General = new("General", true), ThrowOut = new("ThrowOut", true);
        }
        public SubBehavID ID;
        public SSOracleBehavior owner;
        protected SubBehavior(SSOracleBehavior owner, SubBehavID ID) { this.owner = owner; this.ID = ID; }
        public Oracle oracle => owner.oracle;
        public Player player => owner.player;
        public Action action => owner.action;
        public int inActionCounter => owner.inActionCounter;
        public virtual void Update() { }
        public virtual void Activate(Action oldAction, Action newAction) { }
        public virtual void Deactivate() { }
        public virtual void NewAction(Action oldAction, Action newAction) { }
        public virtual bool Gravity => true;
        public virtual float LowGravity => -1f;
    }
    public class NoSubBehavior : SubBehavior { public NoSubBehavior(SSOracleBehavior owner) : base(owner, SubBehavID.General) { } }
    public abstract class TalkBehavior : SubBehavior
    {
        protected TalkBehavior(SSOracleBehavior owner, SubBehavID ID) : base(owner, ID) { }
        public DialogBox dialogBox => owner.dialogBox;
        public string Translate(string s) => owner.rainWorld.inGameTranslator.Translate(s);
    }
    public class ConversationBehavior : TalkBehavior
    {
        public Conversation.ID convoID;
        public ConversationBehavior(SSOracleBehavior owner, SubBehavID ID, Conversation.ID convoID) : base(owner, ID) { this.convoID = convoID; }
    }
    public class ThrowOutBehavior : TalkBehavior
    {
        public ThrowOutBehavior(SSOracleBehavior owner) : base(owner, SubBehavID.ThrowOut) { }
        public override void Activate(Action oldAction, Action newAction) => owner.throwOutCounter = 0;
        public override void Update() => On.SSOracleBehavior.ThrowOutBehavior._Update.Chain(self => self.owner.throwOutCounter++)(this);
    }
    public class PebblesConversation : Conversation
    {
        public SSOracleBehavior owner;
        public ConversationBehavior convBehav;
        public PebblesConversation(SSOracleBehavior owner, ConversationBehavior convBehav, ID id, DialogBox dialogBox) : base(owner, id, dialogBox) { this.owner = owner; this.convBehav = convBehav; AddEvents(); }
        /// <summary>
        /// The body is empty, so a conversation has only the events its hooks add, while the game's
        /// AddEvents loads the dialogue for the conversation's id.
        /// </summary>
        public void AddEvents() => On.SSOracleBehavior.PebblesConversation._AddEvents.Chain(self => { })(this);
    }

    public Oracle oracle;
    public Player player;
    public Action action = Action.General_Idle;
    public MovementBehavior movementBehavior = MovementBehavior.Idle;
    public SubBehavior currSubBehavior;
    public List<SubBehavior> allSubBehaviors = new();
    public PebblesConversation conversation;
    public DataPearl inspectPearl;
    public List<DataPearl.AbstractDataPearl> readDataPearlOrbits = new();
    public List<EntityID> talkedAboutThisSession = new();
    public int inActionCounter, throwOutCounter, timeSinceSeenPlayer = -1;
    public float killFac, getToWorking;
    public Vector2 nextPos;

    public SSOracleBehavior(Oracle oracle) { this.oracle = oracle; currSubBehavior = new NoSubBehavior(this); allSubBehaviors.Add(currSubBehavior); }
    public RainWorld rainWorld => oracle.room.game.rainWorld;
    public DialogBox dialogBox => oracle.room.game.cameras[0].hud.dialogBox;
    public List<Player> PlayersInRoom => oracle.room.PlayersInRoom;
    public string NameForPlayer() => "little creature";
    public void SlugcatEnterRoomReaction() { }
    /// <summary>
    /// TurnOffSSMusic and SlugcatEnterRoomReaction do nothing here, while in the game they act on
    /// the oracle's music and the player's arrival.
    /// </summary>
    public void TurnOffSSMusic(bool abruptEnd) { }
    public void SetNewDestination(Vector2 dst) => nextPos = dst;
    public void LockShortcuts() => oracle.room.lockedShortcuts = true;
    public void UnlockShortcuts() => oracle.room.lockedShortcuts = false;
    public void InitateConversation(Conversation.ID convoId, ConversationBehavior cb) { conversation?.Destroy(); conversation = new PebblesConversation(this, cb, convoId, dialogBox); }

    /// <summary>Counts the action's updates, sees the player once it is in the room, runs the sub-behaviour and the conversation.</summary>
    public void Update(bool eu) => On.SSOracleBehavior._Update.Chain((self, e) =>
    {
        self.inActionCounter++;
        self.player = self.PlayersInRoom.FirstOrDefault();
        if (self.player != null && self.timeSinceSeenPlayer < 0) { self.SeePlayer(); self.timeSinceSeenPlayer = 0; }
        if (self.player != null) self.timeSinceSeenPlayer++;
        self.currSubBehavior.Update();
        self.conversation?.Update();
    })(this, eu);

    public void SeePlayer() => On.SSOracleBehavior._SeePlayer.Chain(self => self.SlugcatEnterRoomReaction())(this);

    /// <summary>Sets the action and switches to its sub-behaviour: ThrowOut actions throw out, the rest idle.</summary>
    public void NewAction(Action nextAction) => On.SSOracleBehavior._NewAction.Chain((self, next) =>
    {
        var old = self.action;
        self.currSubBehavior.NewAction(old, next);
        self.action = next;
        self.inActionCounter = 0;
        var id = next.value.StartsWith("ThrowOut") ? SubBehavior.SubBehavID.ThrowOut : SubBehavior.SubBehavID.General;
        var sub = self.allSubBehaviors.FirstOrDefault(s => s.ID == id);
        if (sub == null) { sub = id == SubBehavior.SubBehavID.ThrowOut ? new ThrowOutBehavior(self) : new NoSubBehavior(self); self.allSubBehaviors.Add(sub); }
        self.currSubBehavior.Deactivate();
        sub.Activate(old, next);
        self.currSubBehavior = sub;
    })(this, nextAction);

    public void SpecialEvent(string eventName) => On.SSOracleBehavior._SpecialEvent.Chain((self, e) => { })(this, eventName);
}
