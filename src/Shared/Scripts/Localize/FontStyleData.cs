using System;
using Shared.Scripts.UI;
using TMPro;
using UnityEngine;

namespace Shared.Scripts.Localize
{
	/// <summary>
	/// The fonts of one text style in one language, and the material of each button state.
	/// </summary>
	[Serializable]
	public class FontStyleData
	{
		public TMP_FontAsset font;
		public Font ttfFont;

		public Material normalMaterial;
		public Material highlightedMaterial;
		public Material pressedMaterial;
		public Material disabledMaterial;

		/// <summary>
		/// The material for the state; a state without one uses the normal material, and without
		/// that the font's own.
		/// </summary>
		public Material GetStateMaterial(CalmeFenButton.USelectionState state)
		{
			Material material;
			switch (state)
			{
				case CalmeFenButton.USelectionState.Highlighted: material = highlightedMaterial; break;
				case CalmeFenButton.USelectionState.Pressed: material = pressedMaterial; break;
				case CalmeFenButton.USelectionState.Disabled: material = disabledMaterial; break;
				default: material = normalMaterial; break;
			}
			if (material == null) material = normalMaterial;
			if (material == null && font != null) material = font.material;
			return material;
		}
	}
}
