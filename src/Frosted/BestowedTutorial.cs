/*
 * A room object that runs one setup on the first update where the first living player is realized
 * in its room. It places that player standing at a fixed spot, places the other players in
 * PlayersInRoom 75 units to its right, and shows a translated prompt about spitting rocks.
 */
using System.Linq;
using UnityEngine;

namespace Frosted;

public class BestowedTutorial : UpdatableAndDeletable
    {
        bool firstStart;
        public BestowedTutorial(Room room)
        {
            firstStart = true;
            this.room = room;
        }

        public override void Update(bool eu)
        {
            base.Update(eu);
            AbstractCreature absPlayer = room.game.FirstAlivePlayer;

            // The check is repeated each frame until the player exists, is realized and stands in
            // this room, so the setup waits for the player to arrive.
            if (firstStart && room.game.Players.Count > 0
                && absPlayer != null && absPlayer.realizedCreature != null
                && absPlayer.realizedCreature.room == room)
            {
                Vector2 initPos = new Vector2(525f, 2100f);
                //first player
                absPlayer.realizedCreature.bodyChunks[0].HardSetPosition(initPos + new Vector2(0f, 0f));
                // The second chunk sits 10 units above the first, so for the first player it goes
                // to (525, 2110).
                absPlayer.realizedCreature.bodyChunks[1].HardSetPosition(initPos + new Vector2(0f, 10f));
                (absPlayer.realizedCreature as Player).standing = true;

                //all other players
                var plrs = room.PlayersInRoom;

                for (int i = 1; i < plrs.Count; i++)
                {
                    plrs[i].bodyChunks[0].HardSetPosition(initPos + new Vector2(75f, 0f));
                    plrs[i].bodyChunks[1].HardSetPosition(initPos + new Vector2(75f, 10f));
                    plrs[i].standing = true;
                }


                //The prompt
                room.game.cameras.First().hud.textPrompt.AddMessage(room.game.manager.rainWorld.inGameTranslator.Translate("Spitting up a rock you swallowed will launch it, causing massive blunt force trauma."),
                    500, 800, false, false);

                // Cleared here so every later update skips the block.
                firstStart = false;
            }
        }
    }
