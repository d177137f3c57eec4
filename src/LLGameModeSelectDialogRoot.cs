/*
 * Modal menu that asks how to start a game and hands the answer back as an asynchronous GameConfig
 * task. RunDialog resets the completion flag, registers Cancel with the back button and starts a
 * coroutine that animates the menu in. The coroutine then polls _complete each frame. Each button
 * handler settles the shared _result task, pops Cancel from the back button and sets _complete,
 * after which the coroutine animates the menu out and deactivates it. Local play completes with a
 * null config, the tutorial builds its own config, and online play cancels the task before
 * switching scenes.
 */
using System.Collections;
using DG.Tweening;
using Game.CoreLogic;
using Game.Localisation;
using Game.UI.Dialogs;
using LoveLetter.Scenes;
using LoveLetter.Scripts.Audio;
using Shared.DordaTec.Scenes;
using Shared.Scripts;
using Shared.Scripts.Services;
using Shared.Scripts.UI;
using Sirenix.OdinInspector;
using UnityEngine;
using Zenject;

public class LLGameModeSelectDialogRoot : SceneRoot {
	[Inject] private ICurtains _curtains;
	[Inject] protected SceneDirector _director;
	[Inject] private LLSFXService _sfx;
	[Inject] private UserService _userService;
	[Inject] private BackButtonManager _backButtonManager;
	[Inject] private LLLocalisationService _localisation;

	[SerializeField]  [Required] protected RectTransform _titlePanel;
	[SerializeField]  [Required] protected LLScrollPanel _scrollPanel;
	[SerializeField]  [Required] protected CanvasGroup _fade;
	[SerializeField]  [Required] protected RectTransform[] _punchElements;

	private bool _complete;
	/// <summary>
	/// Set by the dialog coroutine; the handlers complete or cancel it, so they must only run after
	/// RunDialog.
	/// </summary>
	private AsyncTask<GameConfig> _result;

	public void Awake () {
		gameObject.SetActive(false);
	}

	protected override IEnumerator GoRoutine () {
		return base.GoRoutine();
	}

	private IEnumerator RunDialogRoutine (AsyncTask<GameConfig> result) {
		_result = result;

		_fade.alpha = 0;
		gameObject.SetActive(true);

		// Hidden position is one panel height up on y with x unchanged; the panel slides from
		// there to the origin and back on close.
		Vector2 titleHiddenPos = new Vector2(_titlePanel.anchoredPosition.x, _titlePanel.rect.height);
		_titlePanel.anchoredPosition = titleHiddenPos;

		_titlePanel.DOAnchorPos(Vector3.zero, .3f, false).SetEase(Ease.OutSine);
		_fade.DOFade(1, .3f);

		_scrollPanel.Show();

		_sfx.PlayEffect(LLSFXRepo.EventSoundEffect.MenuOpen);
		UIUtils.TweenPunch(_punchElements);

		while (!_complete) yield return null;

		_sfx.PlayEffect(LLSFXRepo.EventSoundEffect.MenuClose);
		_fade.DOFade(0, .3f);
		_scrollPanel.Hide();
		_titlePanel.DOAnchorPos(titleHiddenPos, .3f, false);

		// Matches the 0.3 s outro tweens so the object is deactivated only after they finish.
		yield return new WaitForSeconds(.3f);
		gameObject.SetActive(false);
	}

	public AsyncTaskStatusT<GameConfig> RunDialog () {
		_backButtonManager.Push(Cancel);

		gameObject.SetActive(true);
		_complete = false;

		AsyncTask<GameConfig> result = new AsyncTask<GameConfig>();
		// StartCoroutine runs the routine up to its first yield right away, so _result is already
		// assigned when the task is returned.
		StartCoroutine(RunDialogRoutine(result));

		return (result);
	}

	public void Cancel () {
		_backButtonManager.Pop(Cancel, false);
		_result.Cancel();
		_complete = true;
	}

	/// <summary>
	/// Completes with null rather than a config; the caller receives no GameConfig for local play.
	/// </summary>
	public void PlayLocalGame () {
		_backButtonManager.Pop(Cancel, true);
		_result.Complete(null);
		_complete = true;
	}

	public void PlayTutorial () {
		_backButtonManager.Pop(Cancel, true);

		string playerName = _userService.GetUserName(_localisation, GameConfig.ePlayerType.Human);
		// The AI name lookup passes an extra argument of 1 that the human lookup omits.
		string aiName = _userService.GetUserName(_localisation, GameConfig.ePlayerType.AI, 1);

		var players = new System.Collections.Generic.List<GamePlayerConfig>
			{
			new GamePlayerConfig(GameConfig.ePlayerType.Human, playerName, GameConfig.AIDifficulty.Medium),
			new GamePlayerConfig(GameConfig.ePlayerType.AI, aiName, GameConfig.AIDifficulty.Tutorial)
			};
		players[0].playerIconIndex = 0;  // Set fixed icon for tutor.
		players[1].playerIconIndex = 1;

		GameConfig tutorialConfig = new GameConfig(players.ToArray(), GameConfig.eGameType.Tutorial, 2);
		_result.Complete(tutorialConfig);
		_complete = true;
	}

	/// <summary>
	/// The caller's task is cancelled rather than completed, so whoever awaits RunDialog gets no
	/// config while the scene change to the connect screen runs.
	/// </summary>
	public void PlayOnlineGame ( bool isPublicGame ) {
		_backButtonManager.Pop(Cancel, true);
		_result.Cancel();
		_complete = true;

		_curtains.ChangeSceneT<NMGameConnectRoot, NMGameConnectRoot.Params>(isPublicGame ? NMGameConnectRoot.DefaultPublic : NMGameConnectRoot.DefaultPrivate);
	}
}
