/*
 * Desktop results scene whose only override, Go, just calls the base implementation, so it behaves
 * exactly like LLResultsSceneRoot.
 */
namespace LoveLetter.Scenes.Desktop
{
	using DG.Tweening;
	using UnityEngine;
	using Zenject;
	using Assets.Game.CoreLogic;
	using UnityEngine.UI;
	using Game.UI;
	using Game.CoreLogic;
	using Shared.Scripts;
	using Shared.Scripts.Achievements;
	using LoveLetter.Scripts.Audio;
	using Game.Localisation;
	using Shared.Scripts.UI;
	using Game.Achievements;
	using Shared.Scripts.Services;

	/// <summary>
	/// Root for the Results scene on Desktop..
	/// </summary>
	public class LLResultsSceneDesktopRoot : LLResultsSceneRoot
	{
		protected override void Go()
		{	
			base.Go();
		}
	}
}
