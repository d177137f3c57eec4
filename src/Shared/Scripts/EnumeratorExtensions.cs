using System.Collections;

namespace Shared.Scripts
{
    public static class EnumeratorExtensions
    {
        /// <summary>
        /// Steps a routine to its end at once, nested routines included; anything else it yields
        /// (waits, tweens) is passed over. A null routine does nothing.
        /// </summary>
        public static void RunRoutineImmediate(this IEnumerator routine)
        {
            if (routine == null)
            {
                return;
            }
            while (routine.MoveNext())
            {
                (routine.Current as IEnumerator).RunRoutineImmediate();
            }
        }
    }
}
