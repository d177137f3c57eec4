/*
 * Holds one public coroutine enumerator, routine, and has no behaviour of its own.
 */
using System.Collections;

namespace Game.Tutorial
{
    public class TutorialActionProcessor
    {
        public IEnumerator routine;
    }
}
