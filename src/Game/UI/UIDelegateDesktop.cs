/*
 * Waits for the given number of seconds between rounds unless the inherited skip flag is set, then
 * sends a RoundEndEvent to every registered handler before the coroutine finishes.
 */
using System.Collections;
using Game.CoreLogic;
using Game.UI.Gameplay;
using Game.UI.Events;
using UnityEngine;


namespace Game.UI
{
    public class UIDelegateDesktop : UIDelegate
    {

        public override IEnumerator WaitForNextRound( int seconds )
        {
            if( !shouldSkipToEndOfRound )
            {
                yield return new WaitForSeconds( seconds );
            }
           
           yield return GameEventController.TriggerEvent(new RoundEndEvent());
        }

    }
}
