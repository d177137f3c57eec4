/*
 * Keeps, for every achievement, a pair of live instances (the current state and the last-viewed
 * state) and serialises only their data objects to JSON. LoadRepo builds the pairs from prefabs.
 * The data fields stored in each pair are the same objects as the instances' Data, so merging JSON
 * into them updates the live achievements. Merges are driven by the local list: entries matched by
 * ID are merged, and entries that exist only in the incoming data are dropped.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Shared.Scripts.Achievements
{
	[Serializable]
	public class AchievementServiceData : IDisposable
	{
		[JsonProperty] private List<AchievementStateData> _achievements = new List<AchievementStateData>();

		public void Dispose()
		{
			foreach (AchievementStateData achievementState in _achievements)
			{
				UnityEngine.Object.DestroyImmediate(achievementState.currentState.gameObject);
				
				if ( achievementState.lastViewedState != null )
				{
					UnityEngine.Object.DestroyImmediate(achievementState.lastViewedState.gameObject);
				}
			}
		}

		public List<AchievementStateData> GetAchievements()
		{
			return _achievements;
		}

		public AchievementStateData GetAchievement(string ID)
		{
			// Returns null when no entry has this ID.
			return _achievements.Find(achievement => { return achievement.currentStateData.achievementID == ID; });
		}

		public void ResetLastState(AchievementStateData achievementState)
		{
			// Merging current into last viewed marks current progress as seen, so HasNewProgress
			// turns false for it.
			achievementState.lastViewedState.Data.Merge(achievementState.currentState.Data);
		}

		public void ResetLastState(string achievementID)
		{
			ResetLastState(GetAchievement(achievementID));
		}

		public void ResetLastStates()
		{
			foreach (var achievementState in _achievements)
			{
				ResetLastState(achievementState);
			}
		}

		public void LoadRepo(AchievementRepo repo)
		{
			foreach (Achievement achievement in repo.achievements)
			{
				var newAchievement = UnityEngine.Object.Instantiate(achievement);
				UnityEngine.Object.DontDestroyOnLoad( newAchievement.gameObject );
				newAchievement.gameObject.SetActive(false);
				// The prefab's asset name becomes the achievement ID, so it must match the IDs
				// found in saved JSON.
				newAchievement.Data.achievementID = achievement.name;

				// Cloned from the fresh instance and then reset, so last viewed starts with no
				// progress.
				var lastViewedAchievement = UnityEngine.Object.Instantiate( newAchievement );
				lastViewedAchievement.Data.achievementID = newAchievement.achievementID;
				lastViewedAchievement.Reset();
				UnityEngine.Object.DontDestroyOnLoad( lastViewedAchievement );
				lastViewedAchievement.gameObject.SetActive(false);

				var achievementStateData = new AchievementStateData();
				achievementStateData.currentStateData = newAchievement.Data;
				achievementStateData.lastViewedStateData = lastViewedAchievement.Data;
				achievementStateData.currentState = newAchievement;
				achievementStateData.lastViewedState = lastViewedAchievement;
				
				_achievements.Add(achievementStateData);
			}
		}

		public string ToJSON()
		{
			// Writing all type names lets CreateDataFromJSON restore subclass data, such as
			// CountableAchievementData, as that type.
			var settings = new JsonSerializerSettings {TypeNameHandling = TypeNameHandling.All};
			return JsonConvert.SerializeObject(this, settings);
		}

		public void FromJSON(string json)
		{
			Merge(CreateDataFromJSON(json));
		}

		public void Merge(AchievementServiceData otherData)
		{
			foreach (var achievementStateData in _achievements)
			{
				var otherStateData = otherData.GetAchievement(achievementStateData.currentStateData.achievementID);
				
				// Saved data that lacks this achievement leaves it unchanged.
				if ( otherStateData == null )
				{
					continue;
				}

				achievementStateData.Merge(otherStateData);
			}
		}

		public void Merge(string json)
		{
			Merge(CreateDataFromJSON(json));
		}

		public static AchievementServiceData CreateDataFromJSON(string json)
		{
			var settings = new JsonSerializerSettings {TypeNameHandling = TypeNameHandling.Auto};
			return JsonConvert.DeserializeObject<AchievementServiceData>(json, settings);
		}

		/// <summary>
		/// Merges B into A and returns A as JSON; achievements present only in B are left out of
		/// the result.
		/// </summary>
		public static string MergeData(string dataA, string dataB)
		{
			var dataA_Obj = AchievementServiceData.CreateDataFromJSON( dataA );
			var dataB_Obj = AchievementServiceData.CreateDataFromJSON( dataB );

			dataA_Obj.Merge( dataB_Obj );
			return dataA_Obj.ToJSON();
		}
	}
}
