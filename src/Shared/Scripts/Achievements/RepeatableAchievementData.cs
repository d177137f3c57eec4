/*
 * Achievement state with a running total and a last score.
 */
using System;
using UnityEngine;

namespace Shared.Scripts.Achievements
{
	[Serializable]
	public class RepeatableAchievementData : AchievementData
	{
		public int totalCount;
		public int lastScore;

		public override void Reset()
		{
			IsComplete = false;
			totalCount = 0;
			lastScore = 0;
		}

		public override void Merge(AchievementData data)
		{
			base.Merge(data);
			var repeatableData = data as RepeatableAchievementData;
			// totalCount keeps the larger value; lastScore is not merged.
			totalCount = Mathf.Max(totalCount, repeatableData.totalCount);
		}

		public override bool CompareTo(AchievementData otherData)
		{
			var otherAchievementData = otherData as RepeatableAchievementData;
			if (otherAchievementData == null) return base.CompareTo(otherData);

			// Equal when totals and completion match; lastScore plays no part.
			return totalCount == otherAchievementData.totalCount && base.CompareTo(otherData);
		}
	}
}
