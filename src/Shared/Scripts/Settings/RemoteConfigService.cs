/*
 * On initialize, asks LoveLetterGlobalSettings for a config name for TSettings and, if there is
 * one, downloads the base URL plus that name in a coroutine. Each key of the returned JSON object
 * is matched by exact name to a public static field or settable property of TSettings, and its
 * value is converted to that member's type. Keys that match nothing or fail to convert are skipped
 * with a warning while the rest still apply. Anything read before the download ends sees the
 * built-in values.
 */
using System;
using System.Collections;
using System.Reflection;
using AiUnity.NLog.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Zenject;

namespace Shared.Scripts.Settings
{
	/// <summary>
	/// Fetches the remote config named for TSettings and applies its values to the public static
	/// fields and properties of TSettings with the same names. When there is no config to fetch
	/// (an empty name, as everywhere outside Production), or it can't be had or read, the built-in
	/// values stay.
	/// </summary>
	public class RemoteConfigService<TSettings> : IInitializable
	{
		[Inject] private CoroutineRunner _coroutineRunner;

		private NLogger _logger;

		private NLogger logger
		{
			get { return _logger = _logger ?? NLogManager.Instance.GetLogger(this); }
		}

		public void Initialize()
		{
			var configName = LoveLetterGlobalSettings.RemoteConfigName(typeof(TSettings));
			if (string.IsNullOrEmpty(configName))
			{
				logger.Info("No remote config for " + typeof(TSettings).Name + ": keeping the built-in values");
				return;
			}

			_coroutineRunner.Run(FetchConfig(LoveLetterGlobalSettings.RemoteConfigBaseURL() + "/" + configName));
		}

		private IEnumerator FetchConfig(string url)
		{
			logger.Info("Fetching remote config " + url);
			// The using block disposes WWW on every exit, the early yield break included.
			using (var www = new WWW(url))
			{
				yield return www;

				if (!string.IsNullOrEmpty(www.error))
				{
					logger.Warn("Remote config " + url + " failed (" + www.error + "): keeping the built-in values");
					yield break;
				}

				ApplyConfig(url, www.text);
			}
		}

		private void ApplyConfig(string url, string text)
		{
			JObject config;
			try
			{
				// Valid JSON that is not an object, such as an array, yields null here and is
				// handled below.
				config = JToken.Parse(text) as JObject;
			}
			catch (JsonException e)
			{
				logger.Warn("Remote config " + url + " is not JSON (" + e.Message + "): keeping the built-in values");
				return;
			}

			if (config == null)
			{
				logger.Warn("Remote config " + url + " is not a JSON object: keeping the built-in values");
				return;
			}

			const BindingFlags flags = BindingFlags.Public | BindingFlags.Static;
			int applied = 0;
			foreach (var entry in config.Properties())
			{
				var field = typeof(TSettings).GetField(entry.Name, flags);
				// A property is looked up only when no field has that name.
				var property = field == null ? typeof(TSettings).GetProperty(entry.Name, flags) : null;
				Type valueType;
				// Constants and readonly fields can't be written, so they are reported like
				// missing members.
				if (field != null && !field.IsLiteral && !field.IsInitOnly)
				{
					valueType = field.FieldType;
				}
				else if (property != null && property.GetSetMethod() != null)
				{
					valueType = property.PropertyType;
				}
				else
				{
					logger.Warn("Remote config: " + typeof(TSettings).Name + " has no settable " + entry.Name);
					continue;
				}

				object value;
				try
				{
					// Example: a key Speed of 1.5 sets a float field to 1.5, while "fast" fails
					// here and leaves that field as built in.
					value = entry.Value.ToObject(valueType);
				}
				catch (Exception e)
				{
					logger.Warn("Remote config: " + entry.Name + " is not a " + valueType.Name + " (" + e.Message + ")");
					continue;
				}

				if (field != null)
				{
					field.SetValue(null, value);
				}
				else
				{
					property.SetValue(null, value);
				}
				applied++;
			}

			// applied counts only the members actually set, while config.Count counts every key.
			logger.Info("Remote config " + url + ": applied " + applied + " of " + config.Count + " values to " + typeof(TSettings).Name);
		}
	}
}
