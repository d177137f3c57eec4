/*
 * Online event holding a join outcome as one of seven named values in Result.
 */
namespace Game.Shared.Online
{
    public class JoinGameEvent : IOnlineEvent
    {
        public enum eResult
        {
            ok,
            success,
            already_joined,
            room_full,
            unknown_room,
            unkown_error,
            cannot_create
        };

        public eResult Result;
    }
}
