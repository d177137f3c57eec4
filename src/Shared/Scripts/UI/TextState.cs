/*
 * Holds the four materials a text uses in its normal, highlighted, pressed and disabled states.
 * Two states are equal only when each pair of materials compares equal under Unity's object
 * equality.
 */
using System;
using UnityEngine;

namespace Shared.Scripts.UI {
	[Serializable]
	public struct TextState : IEquatable<TextState>
	{
		[SerializeField] public Material NormalMat;

		[SerializeField] public Material HighlightedMat;

		[SerializeField] public Material PressedMat;
		
		[SerializeField] public Material DisabledMat;
		
		public bool Equals(TextState other) {
			return NormalMat == other.NormalMat && HighlightedMat == other.HighlightedMat && PressedMat == other.PressedMat && DisabledMat == other.DisabledMat;
		}
	}
}
