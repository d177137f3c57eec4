/*
 * Runs a coroutine to its end within one call and steps into any yielded IEnumerator; other
 * yielded values are passed over without waiting.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Shared.Scripts
{
	public class UTUtils
	{
		public static void RunRoutineImmediate(IEnumerator routine)
		{
			if (routine == null)
			{
				return;
			}

			while (routine.MoveNext())
			{
				if (routine.Current is IEnumerator)
				{
					RunRoutineImmediate(routine.Current as IEnumerator);
				}
			}
		}
	}
}
