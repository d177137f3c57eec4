/*
 * Saved state shared by every achievement: an ID and a completion flag, with subclasses adding
 * counters.
 */
using System;

namespace Shared.Scripts.Achievements
{
	[Serializable]
	public class AchievementData
	{
		public string achievementID;
		public bool IsComplete;

		public virtual void Reset()
		{
			IsComplete = false;
		}
		
		public virtual void Merge(AchievementData data)
		{
			achievementID = data.achievementID;
			// Completion is ORed, so a merge never turns a completed achievement back to
			// incomplete.
			IsComplete = IsComplete || data.IsComplete;
		}

		/// <summary>
		/// Returns true when the two states are equal; it is not an ordering.
		/// </summary>
		public virtual bool CompareTo(AchievementData otherData)
		{
			return IsComplete == otherData.IsComplete;
		}
	}
}
