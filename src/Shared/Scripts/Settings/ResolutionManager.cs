using System.Collections;
using AiUnity.NLog.Core;
using UnityEngine;
using Zenject;

namespace Shared.Scripts.Settings
{
	/// <summary>
	/// The desktop window: which monitor it is on and whether it is windowed or a borderless
	/// full-screen window. The choices are saved and applied again at the next start.
	/// </summary>
	public class ResolutionManager : IInitializable
	{
		private const string SelectedMonitorKey = "selected_monitor";
		private const string SelectedScreenModeKey = "SelectedScreenMode";
		/// <summary>
		/// The key the engine's desktop player reads at start to open on a monitor.
		/// </summary>
		private const string EngineSelectMonitorKey = "UnitySelectMonitor";

		/// <summary>
		/// In the order of the settings panel's window mode options: "Windowed", "Borderless
		/// Windowed".
		/// </summary>
		private static readonly FullScreenMode[] SupportedScreenModes = { FullScreenMode.Windowed, FullScreenMode.FullScreenWindow };

		/// <summary>
		/// A window takes this share of its monitor's width and height.
		/// </summary>
		private const float WindowedScale = 0.75f;

		[Inject] private CoroutineRunner _coroutineRunner = null;

		private int _selectedMonitor;

		private NLogger _logger;

		private NLogger logger
		{
			get { return _logger = _logger ?? NLogManager.Instance.GetLogger(this); }
		}

		public void Initialize()
		{
			_selectedMonitor = ClampMonitor(PlayerPrefs.GetInt(SelectedMonitorKey, 0));
			if (PlayerPrefs.HasKey(SelectedScreenModeKey))
			{
				_coroutineRunner.Run(SetScreenMode((FullScreenMode)PlayerPrefs.GetInt(SelectedScreenModeKey)));
			}
		}

		public Display[] GetAllDisplays()
		{
			return Display.displays;
		}

		public FullScreenMode[] GetSupportedScreenModes()
		{
			return SupportedScreenModes;
		}

		/// <summary>
		/// Saved at once; the window moves when the screen mode is next set.
		/// </summary>
		public int SelectedMonitor
		{
			set
			{
				_selectedMonitor = ClampMonitor(value);
				PlayerPrefs.SetInt(SelectedMonitorKey, _selectedMonitor);
				PlayerPrefs.SetInt(EngineSelectMonitorKey, _selectedMonitor);
				PlayerPrefs.Save();
			}
		}

		/// <summary>
		/// Sizes the window to the selected monitor in the given mode; a mode the panel does not
		/// offer becomes a borderless full-screen window. A full-screen window first becomes a
		/// window for a frame, so that it can change monitor.
		/// </summary>
		public IEnumerator SetScreenMode(FullScreenMode mode)
		{
			if (System.Array.IndexOf(SupportedScreenModes, mode) < 0)
			{
				mode = FullScreenMode.FullScreenWindow;
			}

			PlayerPrefs.SetInt(SelectedScreenModeKey, (int)mode);
			PlayerPrefs.Save();

			var display = Display.displays[ClampMonitor(_selectedMonitor)];
			int width = display.systemWidth;
			int height = display.systemHeight;

			if (Screen.fullScreenMode != FullScreenMode.Windowed)
			{
				Screen.fullScreenMode = FullScreenMode.Windowed;
				yield return null;
			}

			if (mode == FullScreenMode.Windowed)
			{
				width = Mathf.RoundToInt(width * WindowedScale);
				height = Mathf.RoundToInt(height * WindowedScale);
			}

			logger.Info("Screen mode " + mode + " at " + width + "x" + height + " on monitor " + _selectedMonitor);
			Screen.SetResolution(width, height, mode);
			yield return null;
		}

		private static int ClampMonitor(int index)
		{
			return Mathf.Clamp(index, 0, Mathf.Max(Display.displays.Length - 1, 0));
		}
	}
}
