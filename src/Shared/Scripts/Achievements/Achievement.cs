/*
 * Base component for one achievement, where Data holds its saved state and JSON round trips and
 * merges act on Data only. TypeNameHandling.All writes type names, so a subclass's data type
 * survives serialization. FromJSON reads them back with Auto and merges the result into Data
 * rather than replacing it.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace Shared.Scripts.Achievements
{
	public abstract class Achievement : MonoBehaviour
	{
		public Sprite Icon;
		[SerializeField] public bool includeInUnlockCount = true;

		[HideInInspector] public AchievementData Data = new AchievementData();
		
		[HideInInspector]
		public string achievementID => Data.achievementID;

		/// <summary>
		/// Hook the service calls on each current-state instance once saved data has been loaded.
		/// </summary>
		public virtual void OnAchievementsLoaded(AchievementService achievementService) {}
		
		public void Reset()
		{
			Data.Reset();
		}

		public string ToJSON()
		{
			var settings = new JsonSerializerSettings {TypeNameHandling = TypeNameHandling.All};
			return JsonConvert.SerializeObject(this, settings);
		}

		public void FromJSON(string json)
		{
			var settings = new JsonSerializerSettings {TypeNameHandling = TypeNameHandling.Auto};
			Merge(JsonConvert.DeserializeObject<Achievement>(json, settings));
		}

		public void Merge(Achievement other)
		{
			Data.Merge(other.Data);
		}
	}
}
