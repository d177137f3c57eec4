/*
 * Shows a modal log of game actions. Mount replays every action already in a GameState into the
 * scroll list, and LogEvent appends later ones. Show and Hide fade the background and slide the
 * container between 1000 units up and the origin. Show registers Hide with the back button
 * manager, and each side raises a ToggleEventLogEvent, the closing one only after the slide-out.
 */
using Assets.Game.CoreLogic;
using Assets.Shared.Scripts.UI;
using DG.Tweening;
using Game.CoreLogic;
using Game.UI.Events;
using LoveLetter.Scripts;
using LoveLetter.Scripts.Audio;
using Shared.Scripts;
using Sirenix.OdinInspector;
using UnityEngine;
using Zenject;

public class LLGameLogRoot : SceneRoot
{
    [Inject]
    private BackButtonManager _backButtonManager;

    [SerializeField]
    private GameObject _root;

    [SerializeField, Required]
    private CanvasGroup _container;

    [SerializeField, Required]
    private CanvasGroup _background;

    [SerializeField, Required]
    private LLGameLogScrollList _logListTemplate;

    [Inject]
    private LLSFXService _sfx;

    /// <summary>
    /// Off-screen start point, 1000 local units above the resting position inPos.
    /// </summary>
    private Vector3 outPos = new Vector3(0, 1000);
    private Vector3 inPos = new Vector3(0, 0);

    /// <summary>
    /// Starts hidden: the container sits at the out position, is transparent, and the object is
    /// inactive until Show.
    /// </summary>
    public void Awake ()
    {
        _container.transform.localPosition = outPos;
        _container.alpha = 0;
        _background.alpha = 0;
        gameObject.SetActive(false);
    }

    public void Mount(GameState gameState, GameController gameController)
    {
        foreach (var log in gameState.GameActions)
        {
            LogEvent(gameController, gameState, log);
        }
    }

    public void LogEvent(GameController gameController, GameState gameState, IGameAction action)
    {
        _logListTemplate.LogEvent(gameController, gameState, action);
    }

    public void DebugLogEvent(string message)
    {
        _logListTemplate.DebugLog(message);
    }

    public void Show()
    {
        _backButtonManager.Push(Hide);

        _background.alpha = 0;
        _container.alpha = 0;
        // Resets _container, which the tween moves, so it starts from the out position; a slide-out
        // still running is stopped so it cannot deactivate the log opened now.
        _container.transform.DOKill();
        _container.transform.localPosition = outPos;
        gameObject.SetActive(true);

        StartCoroutine(GameEventController.TriggerEvent(new ToggleEventLogEvent(true)));

        _background.DOFade(1, 0.3f);
        _container.DOFade(1, 0.3f);

        _container.transform.DOLocalMove(inPos, 0.5f).SetEase(Ease.OutSine);
    }

    public void Hide()
    {
        // Hide unregisters itself, so a later back press does not call it again.
        _backButtonManager.Pop(Hide, false);

        _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.MenuSelect);
        _background.DOFade(0, 0.3f);
        _container.DOFade(0, 0.3f);

        // The closing event and the deactivation wait for the 0.5 s slide, which outlasts the 0.3
        // s fades.
        _container.transform.DOLocalMove(outPos, 0.5f).SetEase(Ease.OutSine).OnComplete(() =>
        {
            StartCoroutine(GameEventController.TriggerEvent(new ToggleEventLogEvent(false)));
            gameObject.SetActive(false);
        });
    }
}
