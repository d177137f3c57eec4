/*
 * Holds the achievement prefabs that the service loads from an asset bundle and instantiates.
 */
using UnityEngine;

namespace Shared.Scripts.Achievements
{
	public class AchievementRepo : MonoBehaviour
	{
		public Achievement[] achievements;
	}
}
