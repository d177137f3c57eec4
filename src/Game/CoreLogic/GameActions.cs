/*
 * Defines the records of game events: a common base class for card plays and start/end markers,
 * and a separate base class for chat messages such as taunts, each marked serializable.
 */
using Game.UI;
using Newtonsoft.Json;
using UnityEngine;

namespace Game.CoreLogic
{
    [System.Serializable]
    public class IGameAction
    {

    }


    [System.Serializable]
    public class UseCardAction: IGameAction
    {
        public int CardId;
        public int PlayerId;
        public int GuardTargetCard;
        public int UID;



        /// <summary>
        /// GuardTargetCard is not set here and stays 0 unless it is assigned after construction.
        /// </summary>
        public UseCardAction(int uid, int cardId, int playerId)
        {
            CardId = cardId;
            PlayerId = playerId;
            UID = uid;
        }

        public override string ToString()
        {
            // Joins the fields with slashes, e.g. UID 7, card 3, player 1 and guard target 0 give
            // "7/3/1/0".
            return UID + "/" + CardId + "/" + PlayerId + "/"+GuardTargetCard;
        }
    }
    
    [System.Serializable]
    public class StartGameMarker : IGameAction
    {
    }
    [System.Serializable]
    public class EndGameMarker : IGameAction
    {
        public int WinningPlayerId;
        public EndGameMarker(int playerId)
        {
            WinningPlayerId = playerId;
        }
    }
     
    [System.Serializable]
    public class IGameChat
    {
         public int sender;
    }

    [System.Serializable]
    public class NetTaunt : IGameChat
    {
        public int taunt;
        /// <summary>
        /// Newtonsoft uses this constructor when deserializing, matching its parameter names to the
        /// JSON fields so taunt and sender are filled in.
        /// </summary>
        [JsonConstructor]
        public NetTaunt(int taunt, int sender)
        {
            this.taunt = taunt;
            this.sender = sender;
        }
        
        public NetTaunt (UseTaunt use) {
            this.taunt = use.taunt;
            this.sender = use.sender;
        }
    }
}
