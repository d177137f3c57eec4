using UnityEngine;

namespace Shared.Scripts
{
	/// <summary>
	/// The layout the screen calls for, read from its current size.
	/// </summary>
	public class ScreenInfo
	{
		public enum LayoutOrientation
		{
			Portrait,
			Horizontal
		}

		/// <summary>
		/// A square screen counts as horizontal.
		/// </summary>
		public LayoutOrientation orientation
		{
			get { return Screen.height > Screen.width ? LayoutOrientation.Portrait : LayoutOrientation.Horizontal; }
		}
	}
}
