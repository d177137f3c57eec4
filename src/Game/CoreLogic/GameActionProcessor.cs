/*
 * Holds the coroutine, if any, that an action handler sets for its caller to run.
 */
using System.Collections;

namespace Game.CoreLogic {
    public class GameActionProcessor {
        public IEnumerator routine;
    }
}
