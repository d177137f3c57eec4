using UnityEngine;

namespace Shared.Scripts.Settings
{
	/// <summary>
	/// What kind of device the game runs on, read from the engine.
	/// </summary>
	public class PlatformInfo
	{
		/// <summary>
		/// Screens this many inches across (diagonal) or more count as tablets.
		/// </summary>
		private const float MinTabletDiagonalInches = 6.5f;

		public RuntimePlatform GetPlatform()
		{
			return Application.platform;
		}

		public bool isEditor
		{
			get
			{
				var p = GetPlatform();
				return p == RuntimePlatform.WindowsEditor || p == RuntimePlatform.OSXEditor || p == RuntimePlatform.LinuxEditor;
			}
		}

		/// <summary>
		/// The desktop players, and the editors, which run the desktop build (callers test
		/// isStandalone together with !isEditor for the players alone).
		/// </summary>
		public bool isStandalone
		{
			get
			{
				var p = GetPlatform();
				return isEditor || p == RuntimePlatform.WindowsPlayer || p == RuntimePlatform.OSXPlayer || p == RuntimePlatform.LinuxPlayer;
			}
		}

		/// <summary>
		/// Told from the physical size of the screen; never on desktop, nor when the screen does
		/// not report its dpi.
		/// </summary>
		public bool isTablet
		{
			get
			{
				if (isStandalone || Screen.dpi <= 0)
				{
					return false;
				}

				float widthInches = Screen.width / Screen.dpi;
				float heightInches = Screen.height / Screen.dpi;
				return Mathf.Sqrt(widthInches * widthInches + heightInches * heightInches) >= MinTabletDiagonalInches;
			}
		}
	}
}
