namespace LoveLetter.Scenes.Desktop
{
	using DG.Tweening;
	using Game.Scenes;
	using LoveLetter.Scripts.Audio;
	using Shared.Scripts.Services;
	using UnityEngine;
	using Zenject;

	/// <summary>
	/// Root for the Desktop version of the settings menu.
	/// </summary>
	public class LLDesktopSettingsRoot : LLSettingsRoot
	{

	}
}
