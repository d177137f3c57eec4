/*
 * Achievement state with a progress counter alongside completion.
 */
using System;
using UnityEngine;

namespace Shared.Scripts.Achievements
{
	[Serializable]
	public class CountableAchievementData : AchievementData
	{
		public int currentCount;

		public override void Reset()
		{
			IsComplete = false;
			currentCount = 0;
		}

		public override void Merge(AchievementData data)
		{
			base.Merge(data);
			var countableAchievementData = data as CountableAchievementData;
			// The larger count wins, so local 3 and cloud 5 give 5, and progress never goes down
			// through a merge.
			currentCount = Mathf.Max(currentCount, countableAchievementData.currentCount);
		}

		public override bool CompareTo(AchievementData otherData)
		{
			var otherAchievementData = otherData as CountableAchievementData;
			// Against data that is not countable, only completion is compared.
			if (otherAchievementData == null) return base.CompareTo(otherData);

			return currentCount == otherAchievementData.currentCount && base.CompareTo(otherData);
		}
	}
}
