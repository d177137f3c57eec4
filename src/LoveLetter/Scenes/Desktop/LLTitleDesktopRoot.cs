namespace LoveLetter.Scenes.Desktop
{
	using DG.Tweening;
	using Game.Scenes;
	using LoveLetter.Scripts.Audio;
	using Shared.Scripts;
	using Sirenix.OdinInspector;
	using UnityEngine;
	using Zenject;

	/// <summary>
	/// Root class for the Title scene.
	/// </summary>
	public class LLTitleDesktopRoot : LLTitleRoot
	{
		#region Inspector Variables

		[SerializeField, Required] private GameObject _closeButton;
		
		#endregion

		#region Protected Methods

		protected override void PreGo()
		{
			base.PreGo();
			// Starts the bone animation on the princess image after the base setup has run.
			_princessRect.gameObject.GetComponentInChildren<AutoPlayBones>().StartAnimation();

			// Only show the close button on standalone builds
			_closeButton.gameObject.SetActive(LoveLetterGlobalSettings.Platform.isStandalone);
		}

		#endregion
	}
}
