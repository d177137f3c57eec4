/*
 * Rotates the object Speed degrees about its local z axis each physics step.
 */
using UnityEngine;

namespace RentaBex.Common.Plugin.Utils
{
	public class AutoRotate : MonoBehaviour
	{
		public float Speed = 1f;
		
		private void FixedUpdate()
		{
			transform.Rotate(0, 0, Speed);
		}
	}
}
