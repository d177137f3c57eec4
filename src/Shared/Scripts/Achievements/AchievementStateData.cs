/*
 * Pairs an achievement's current and last-viewed states; only the data objects go into JSON,
 * because the component references are ignored.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace Shared.Scripts.Achievements
{
	[Serializable]
	public class AchievementStateData
	{
		[JsonIgnore] public Achievement currentState;
		[JsonIgnore] public Achievement lastViewedState;

		public AchievementData currentStateData;
		public AchievementData lastViewedStateData;

		public void Merge( AchievementStateData otherState )
		{
			currentStateData.Merge( otherState.currentStateData );
			
			// Incoming data may have no last-viewed state, and in that case only the current state
			// is merged.
			if ( otherState.lastViewedStateData != null )
			{
				lastViewedStateData.Merge( otherState.lastViewedStateData );
			}
		}
	}
}
