/*
 * Shows a horizontally scrolling dialog of accolade entries built from a list of
 * AccoladeInfoConfig, scrolled to one focussed accolade. ShowAccolade starts ShowAccoladesRoutine,
 * which builds the entries, animates them in, then polls _complete each frame. Close sets
 * _complete, either from the back button or from a CloseCardInfo message passed to HandleMessage.
 * The routine then animates everything out and deactivates the object. isShown stays true from the
 * start of the routine until that deactivation.
 */
namespace LoveLetter.Scenes
{
	using Shared.Scripts;
	using DG.Tweening;
	using Game.Achievements;
	using Game.CoreLogic;
	using Game.Localisation;
	using Game.UI.Accolades;
	using Shared.Scripts.UI;
	using UnityEngine;
	using UnityEngine.UI;
	using System.Collections;
	using System.Collections.Generic;
	using System;
	using Zenject;
	using LoveLetter.Scripts.Audio;
	using IGameMessage = Shared.Scripts.IGameMessage;

	/// <summary>
	/// A data class used to pass constructor params into the
	/// accolade dialog
	/// </summary>
	public class AccoladeInfoConfig
	{
		/// <summary>
		/// The accolade's achievementID is how the routine finds which entry to scroll to.
		/// </summary>
		public LLAccolade accolade;
		public RectTransform targetDisplayTransform;

		public AccoladeInfoConfig(LLAccolade accolade, RectTransform targetDisplayTransform)
		{
			this.accolade = accolade;
			this.targetDisplayTransform = targetDisplayTransform;
		}
	}

	/// <summary>
	/// Class which handles showing accolade info dialog objects.
	/// </summary>
	public class LLAccoladeInfoDialogRoot : SceneRoot
	{
		#region Injected
		
		[Inject] private BackButtonManager _backButtonManager;
		[Inject] private DiContainer _diContainer;
		[Inject] private LLSFXService _sfx;
	    #endregion
		
		#region Design Elements

		[Header("Elements")]

		[SerializeField] private CanvasGroup _fadeBG;
		[SerializeField] private ScrollRect _accoladeScrollView;
		[SerializeField] private AccoladeInfoEntry _template;
		[SerializeField] private Button _moveLeftButton;
		[SerializeField] private Button _moveRightButton;
		[SerializeField] private Button _exitButton;
		
		#endregion
		#region Private Variables
	
		private LLAccolade _focussedAccolade;	
		/// <summary>
		/// Set in Start; the arrow buttons are optional, and every arrow tween is guarded by this
		/// flag.
		/// </summary>
		private bool _hasNavigationButtons;
		/// <summary>
		/// Set by Close. The show routine waits on it, and Close checks it so the back-button entry
		/// is popped only once.
		/// </summary>
		private bool _complete;
	    #endregion
		#region Properties
		
		/// <summary>
		/// Gets a value indicating whether this instance is shown.
		/// </summary>
		/// <value>True if this instance is shown, otherwise false.</value>
		public bool isShown { get; private set; }	
		#endregion

		#region OnEnables
		
		public void Start()
		{
			_fadeBG.alpha = 0f;
			_template.gameObject.SetActive(false);
			gameObject.SetActive(false);

			_hasNavigationButtons = _moveLeftButton != null && _moveRightButton != null;
			if(_hasNavigationButtons)
			{
				// A zero-duration scale keeps the arrows invisible until a show with more than one
				// entry scales them in.
				_moveLeftButton.transform.DOScale(0f, 0f);
				_moveRightButton.transform.DOScale(0f, 0f);
			}
		}
		
		#endregion
		
		#region Public

		/// <summary>
		/// Shows the accolade info dialog.
		/// </summary>
		/// <param name="accoladeConfigs">The configs of the accolades to show.</param>
		/// <param name="focussedAccolade">The accolade that
		///  dialog scrolls to.
		/// </param>
		/// <param name="player">The player the accolade belongs to.
		/// If null, descriptions are always shown</param>
		public void ShowAccolade(List<AccoladeInfoConfig> accoladeConfigs, LLAccolade focussedAccolade, Player player = null)
		{
			// The object must be active first, because Unity cannot start a coroutine on an
			// inactive GameObject.
			gameObject.SetActive(true);
			StartCoroutine(ShowAccoladesRoutine(accoladeConfigs, focussedAccolade, player));
		}
		
		public IEnumerator ShowAccoladesRoutine(List<AccoladeInfoConfig> accoladeConfigs, LLAccolade focussedAccolade, Player player = null)
		{
			_focussedAccolade = focussedAccolade;
			// The back button now calls Close; Close pops this same delegate.
			_backButtonManager.Push(Close);
			gameObject.SetActive(true);
			isShown = true;
			_complete = false;

			_accoladeScrollView.enabled = true;

			AccoladeInfoEntry[] accoladeEntries = UIUtils.InitPooledList(
				_accoladeScrollView.content, 1, accoladeConfigs.Count, _template, _diContainer, (accoladeEntry, idx) =>
			{
				accoladeEntry.Init(accoladeConfigs[idx], player);
			});	
			// Forces the layout so content.sizeDelta includes the new entries before the width
			// check below.
			LayoutRebuilder.ForceRebuildLayoutImmediate(_accoladeScrollView.transform as RectTransform);
			if(accoladeConfigs.Count > 1)
			{
				// A float index makes the division fractional. For example, with 5 entries and the
				// focus at index 2, the position is 2 / 4 = 0.5, which is centred.
				float focussedIdx = accoladeConfigs.FindIndex(accoladeConfig => accoladeConfig.accolade.achievementID == _focussedAccolade.achievementID);
				_accoladeScrollView.horizontalNormalizedPosition = focussedIdx / (accoladeConfigs.Count - 1);
			}
			else
			{
				// A single entry takes this branch, which also avoids dividing by Count − 1 = 0.
				_accoladeScrollView.horizontalNormalizedPosition = 0f;
			}
			// Scrolling is enabled only when the content is wider than the scaled screen width.
			_accoladeScrollView.enabled = _accoladeScrollView.content.sizeDelta.x > UIUtils.GetScaledScreenWidth(GetComponentInChildren<Canvas>());
			// With one entry, the viewport stops catching raycasts, so it cannot be dragged.
			_accoladeScrollView.viewport.GetComponent<Image>().raycastTarget = accoladeConfigs.Count > 1;


			// Show animation <-------

			float inDuration = 0.4f;  // also consumed by AccoladeInfoEntry!

			_fadeBG.DOFade(1f, inDuration);
			if(_hasNavigationButtons && accoladeConfigs.Count > 1)
			{
				// The left arrow gets an X scale of −1, so it appears as a mirror image of the
				// right arrow.
				_moveLeftButton.transform.DOScale(new Vector3(-1, 1, 1), inDuration * 0.5f);
				_moveRightButton.transform.DOScale(1f, inDuration * 0.5f);
			}
			_exitButton.transform.DOScale(1f, inDuration * 0.5f);

			foreach(AccoladeInfoEntry accoladeEntry in accoladeEntries)
			{
				accoladeEntry.Show(inDuration);
			}
			
			
			// Play fanfare SFX:
			_sfx.PlayEffect(LLSFXRepo.EventSoundEffect.GetAccolade);
			
			// Even if Close arrives early, the hide animation cannot begin until 0.32 s after the
			// show started.
			yield return new WaitForSeconds(inDuration * 0.8f);

			while(!_complete)
			{
				yield return null;
			}

			// Play close SFX:
			_sfx.PlayEffect(LLSFXRepo.EventSoundEffect.CloseAccolade);
			_accoladeScrollView.enabled = false;
			
			// Hide animation <-------

			float outDuration = 0.3f;

			_fadeBG.DOFade(0f, outDuration);
			if(_hasNavigationButtons)
			{
				_moveLeftButton.transform.DOScale(0f, outDuration * 0.5f);
				_moveRightButton.transform.DOScale(0f, outDuration * 0.5f);
			}
			_exitButton.transform.DOScale(0f, outDuration * 0.5f);

			foreach(AccoladeInfoEntry accoladeEntry in accoladeEntries)
			{
				accoladeEntry.Hide(outDuration);
			}
			
			yield return new WaitForSeconds(outDuration);

			yield return new WaitForFrames(2); // give it couple extra!

			gameObject.SetActive(false);
			// isShown turns false only after the hide animation, the two extra frames and
			// deactivation are done.
			isShown = false;
		}

		/// <summary>
		/// Closes the accolade info dialog.
		/// </summary>
		public void Close()
		{
			// Repeated calls, from the back button and HandleMessage, are ignored after the first.
			if(_complete) return;
			_backButtonManager.Pop(Close, false);
			_complete = true;
		}

		public bool HandleMessage(IGameMessage msg)
		{
			// Only a CloseCardInfo message closes the dialog and is reported as handled; every
			// other message returns false.
			var closeMsg = msg as CloseCardInfo;
			if(closeMsg != null)
			{
				Close();
				return true;
			}
			return false;
		}

		#endregion
	}
}
