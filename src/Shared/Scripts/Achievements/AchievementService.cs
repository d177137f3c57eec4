/*
 * Owns all achievements at run time: loads their prefabs from the "achievements" asset bundle,
 * restores saved progress, saves changes and shows unlock notifications. Progress is stored as
 * JSON in PlayerPrefs and, for a logged-in user, also sent to the cloud in chunks. On load the
 * local copy is merged first and then the cloud copy, and merges only ever raise progress. Each
 * achievement keeps a current and a last-viewed state, and "new progress" means the two differ
 * until ResetLastState copies current into last viewed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Game.Localisation;
using Newtonsoft.Json;
using AiUnity.Common.Extensions;
using AiUnity.Common.Patterns;
using AiUnity.NLog.Core;
using RentaBex.Common.Plugin.Domain;
using TorsaNix.RestApi;
using TorsaNix.Web;
using Shared.Nordadex;
using Shared.Scripts.Achievements;
using Shared.Scripts.Services;
using UnityEngine;
using Zenject;

namespace Shared.Scripts.Achievements
{
	public class AchievementService : AsyncService, IDisposable
	{
		/// <summary>
		/// Payload published on the achievement channel when an achievement is earned.
		/// </summary>
		public class AchievementUnlockMessage
		{
			public string achievement_id;

			public AchievementUnlockMessage(string id)
			{
				achievement_id = id;
			}
		}

		private const string achievement_name_prefix = "achievement_name_";
		private const string achievement_info_prefix = "achievement_info_";

		[Inject] private AssetBundleService _assetBundles;
		[Inject] private SceneDirector _director;
		[Inject] private LLLocalisationService _localisation = null;
		[Inject] private PubSubService _pubSub = null;

		private AchievementNotificationRoot _notifications;

		private const string AchievementDataKey = "achievement_data";
		private AchievementServiceData _achievementData;

		private NLogger _logger;

		[Inject] private NordadexService _nordadex = null;
		[Inject] private UserService _userService = null;

		private NLogger logger
		{
			get
			{
				_logger = _logger ?? NLogManager.Instance.GetLogger(this);
				return _logger;
			}
		}

		protected override IEnumerator LoadRoutine()
		{
			var assetLoad = _assetBundles.LoadAssetAsync<GameObject>("achievements", "AchievementRepo");
			yield return assetLoad;

			var achievementRepo = assetLoad.Asset.GetComponent<AchievementRepo>();

			_achievementData = new AchievementServiceData();
			_achievementData.LoadRepo(achievementRepo);

			// This routine does not wait for the load callback, so OnAchievementsLoaded may run
			// after the notification scene is set up.
			LoadAchievements(() =>
			{
				foreach (var a in _achievementData.GetAchievements())
				{
					a.currentState.OnAchievementsLoaded( this );
				}
			});

			var loadComplete = _director.AddNewScene<AchievementNotificationRoot>();
			yield return loadComplete;
			yield return loadComplete.Root.Ready;

			_notifications = loadComplete.Root;
			// Keeps the notification scene root across scene changes, so later unlocks can still
			// be shown.
			UnityEngine.Object.DontDestroyOnLoad(_notifications);
		}

		public void Dispose()
		{
			logger.Info("Disposing Achievements Service");

			// Saves with disposing set to true, which writes PlayerPrefs but skips the cloud
			// upload, then destroys the instantiated achievement objects.
			if (_achievementData != null)
			{
				SaveAchievements(true);
				_achievementData.Dispose();
			}
		}

		public AchievementStateData GetAchievement(string ID)
		{
			return _achievementData.GetAchievement(ID);
		}

		public List<AchievementStateData> GetAchievements()
		{
			return _achievementData.GetAchievements();
		}

		public string GetLocalisedName(string achievementID)
		{
			return _localisation.GetText(achievement_name_prefix + achievementID);
		}

		public string GetLocalisedDescription(string achievementID)
		{
			string text = _localisation.GetText(achievement_info_prefix + achievementID);

			Achievement achievement = GetAchievement(achievementID).currentState;
			// Looks for a field named targetCount on the concrete achievement type, public or not.
			// If one is found, "{n}" in the text is replaced, so "Win {n} games" with targetCount
			// 10 becomes "Win 10 games".
			FieldInfo field = achievement.GetType().GetField("targetCount", BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
				
			if (field != null)
			{
				var targetCount = field.GetValue(achievement);
				text = text.Replace("{n}", targetCount.ToString());
			}
			
			return text;
		}

		public void ResetLastState(string achievementID, bool writePrefs = true)
		{
			_achievementData.ResetLastState(achievementID);

			if (writePrefs)
			{
				SaveAchievements();
			}
		}

		public void ResetLastStates()
		{
			_achievementData.ResetLastStates();
			SaveAchievements();
		}

		public bool HasNewProgress()
		{
			var achievements = _achievementData.GetAchievements();

			foreach (var achievement in achievements)
			{
				if (HasNewProgress(achievement))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// True when current and last-viewed data differ, for example a countable achievement at 4
		/// whose last-viewed count is 3.
		/// </summary>
		public bool HasNewProgress(AchievementStateData achievement)
		{
			return !achievement.currentState.Data.CompareTo(achievement.lastViewedState.Data);
		}

		public List<AchievementStateData> GetNewlyEarnedAchievements()
		{
			var newAchievements = new List<AchievementStateData>();
			var achievements = _achievementData.GetAchievements();

			foreach (var achievement in achievements)
			{
				// Only completed achievements whose progress the player has not yet viewed count
				// as newly earned.
				if (HasNewProgress(achievement) && achievement.currentState.Data.IsComplete)
				{
					newAchievements.Add(achievement);
				}
			}

			return newAchievements;
		}

		public float GetUnlockedPercent()
		{
			// Only achievements with includeInUnlockCount are counted, and the result is a
			// fraction from 0 to 1: 3 complete out of 12 gives 0.25.
			var includedAchievements = _achievementData.GetAchievements().Where( achievement => achievement.currentState.includeInUnlockCount ).ToList();
			
			var total = includedAchievements.Count();
			float unlocked = includedAchievements.Count( achievement => achievement.currentState.Data.IsComplete );

			return unlocked / total;
		}

		public IEnumerator AchievementEarned(Achievement achievement)
		{
			logger.Info("Achievement earned " + GetLocalisedName(achievement.achievementID) + " - " + achievement.achievementID);
			// Saves first, then publishes, then waits until the notification for this ID has
			// appeared and gone away.
			SaveAchievements();
			_pubSub.Publish(Game.LoveLetterChannels.LLC_Achievement, new AchievementUnlockMessage(achievement.achievementID));

			yield return _notifications.DisplayUnlock(achievement.achievementID);

		}

		public void SaveAchievements()
		{
			SaveAchievements(false);
		}

		public void SaveAchievements(bool disposing)
		{
			var json = _achievementData.ToJSON();
			// PlayerPrefs.Save writes to disk now instead of when the application quits.
			PlayerPrefs.SetString(AchievementDataKey, json);
			PlayerPrefs.Save();

			if (!disposing) //Dont upload if doing a save on exit
			{
				CloudSave(json);
			}
		}

		private void LoadAchievements( Action PostLoad )
		{
			if ( !PlayerPrefs.HasKey( AchievementDataKey ) )
			{
				CloudLoad(PostLoad);
				return;
			}

			var json = PlayerPrefs.GetString(AchievementDataKey);
			_achievementData.FromJSON(json);
			CloudLoad(PostLoad);
		}

		/// <summary>
		/// Merges incoming data into the loaded achievements and saves, which also uploads the
		/// merged result when logged in.
		/// </summary>
		public void SyncData(string dataJson)
		{
			_achievementData.Merge(dataJson);
			SaveAchievements();
		}

		private void CloudSave(string localJson)
		{
			if (!_userService.IsLoggedIn())
			{
				return;
			}
			
			var splitData = new Dictionary<string, string>();

			// Splits the JSON into pieces of at most 2048 characters, keyed achievement_data0,
			// achievement_data1 and so on; 5000 characters gives pieces of 2048, 2048 and 904.
			int length = 2048;
			int i = 0;
			int idx = 0;
			while (i < localJson.Length)
			{
				splitData.Add( AchievementDataKey + idx, localJson.Substring(i, Math.Min(length, localJson.Length - i)) );
				i += length;
				idx++;
			}
			
			var endpoint = new SetGameDataEndpoint( _nordadex.OAuthGate, _nordadex.NetworkParameters, CalmeFenGlobalSettings.GameShortName, 
				splitData);
			endpoint.Execute((result, webError) =>
			{
				if (webError != null)
				{
					// API errors are logged as localised text keyed by "ASM_" plus the error code;
					// otherwise the OAuth description or the raw error is logged. Failures are
					// only logged.
					if (webError is ApiResponseError)
					{
						logger.Warn(_localisation.GetText("ASM_" +
						                                 webError.ToChildError<ApiResponseError>()
							                                 .error_code));
					}
					else if ( webError.GetOAuthError != null )
					{
						logger.Warn( webError.GetOAuthError.error_description );
					}
					else
					{
						logger.Warn( webError.error );
					}
					return;
				}
				
				logger.Info( "Cloud save successful");
			});
		}

		private void CloudLoad(Action PostLoad)
		{
			if (!_userService.IsLoggedIn())
			{
				// PostLoad always runs, whether the user is logged out, the request fails, no data
				// comes back or data is merged.
				PostLoad();
				return;
			}

			var endpoint = new GetGameDataEndpoint( _nordadex.OAuthGate, _nordadex.NetworkParameters, CalmeFenGlobalSettings.GameShortName );
			endpoint.Execute((result, webError) =>
			{
				if (webError != null)
				{
					if (webError is ApiResponseError)
					{
						logger.Warn(_localisation.GetText("ASM_" +
						                                 webError.ToChildError<ApiResponseError>()
							                                 .error_code));
					}
					else if ( webError.GetOAuthError != null )
					{
						logger.Warn( webError.GetOAuthError.error_description );
					}
					else
					{
						logger.Warn( webError.error );
					}
					PostLoad();
					return;
				}
				
				var i = 0;
				var data = string.Empty;
				// Rejoins the pieces in key order, stopping at the first missing index.
				while (result.ContainsKey( AchievementDataKey + i ))
				{
					data += result[ AchievementDataKey + i ];
					i++;
				}

				if (data == string.Empty)
				{
					PostLoad();
					return;
				}
				
				logger.Info( "Cloud load successful");
				// SyncData saves after merging, so a successful cloud load writes PlayerPrefs and
				// uploads the merged result back.
				SyncData( data ); 
				PostLoad();
			});
		}
	}
}
