/*
 * Base tutorial dialog scene root. It shows and hides a scroll panel by tweening its width, swaps
 * the localized text while resizing the dialog to fit, and holds a coroutine until CompleteDialog
 * sets _isComplete. Show and Hide both kill running fade tweens on the dialog before starting
 * their own. Init must be called before ExitGame, which forwards to the stored TutorialUI.
 */
using UnityEngine;
using Shared.Scripts;
using System.Collections;
using DG.Tweening;
using LoveLetter.Scripts.Audio;
using Zenject;
using Assets.Shared.Scripts.UI;
using UnityEngine.UI;
using Shared.Scripts.UI;
using Sirenix.OdinInspector;


public class LLTutorialDialogRoot : SceneRoot
{
    #nullable enable

    [SerializeField, Required] protected RectTransform _dialog = null!;
    [SerializeField, Required] protected CanvasGroup _dialogFade = null!;

    [SerializeField, Required] protected RectTransform _scrollPanel = null!;
    [SerializeField, Required] protected TextLocalizer _text = null!;
    [SerializeField, Required] protected CanvasGroup _textFade = null!;
    [SerializeField, Required] protected RectTransform _textContainer = null!;

    [SerializeField, Required] protected GameObject _clickPanel = null!;
    [SerializeField, Required] protected Button _tapToContinue = null!;

    /// <summary>
    /// The full laid-out size recorded in Start, which Show tweens back to.
    /// </summary>
    protected Vector3 _scrollPanelSize;
    [Inject] private LLSFXService _sfx = null!;

    /// <summary>
    /// Lower limit for the dialog height that SetTextRoutine computes.
    /// </summary>
    private float _minDialogHeight = 100.0f;
    protected Game.Tutorial.TutorialUI _tutorialUI;

    protected bool _isComplete = false;

    public virtual void Init(Game.Tutorial.TutorialUI tutorialUI)
    {
        _tutorialUI = tutorialUI;
    }

    protected virtual void Start()
    {
        _textFade.alpha = 0;
        _dialogFade.alpha = 0;
        _dialog.GetComponent<DialogScaler>().DoLayout();
        LayoutRebuilder.ForceRebuildLayoutImmediate(_dialog);
        _scrollPanelSize = _scrollPanel.sizeDelta;
        // Collapsing the width only after _scrollPanelSize is recorded lets Show tween back to
        // the laid-out size.
        _scrollPanel.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 0);
    }

    public virtual void SetText(string localeKey, float transitionDuration = 0.6f)
    {
        // StartCoroutine needs this GameObject to be active.
        StartCoroutine(SetTextRoutine(localeKey, transitionDuration));
    }

    private float CalcPadding()
    {
        float padding = 0.0f;
        // Walks up from the text's first child through each ancestor until it reaches _dialog,
        // adding the absolute top offset of each one. For example, offsets of -10 and -5 give 15,
        // which scales by 2.1 to 31.5. Every ancestor in between must be a RectTransform.
        var parentTransform = _textContainer.GetChild(0);

        //Get all relevant vertical paddings only from the text parent to the dialog
        while ((parentTransform = parentTransform.parent) != _dialog)
            padding += Mathf.Abs(((RectTransform)parentTransform).offsetMax.y);

        return padding * 2.1f; //This * 2.1f is a hand tweaked magic number that should respond to smaller heights
    }

    private IEnumerator SetTextRoutine(string localeKey, float transitionDuration = 0.6f)
    {
        // Fades the text out over half the duration (0.3 s by default) and waits for it, so the
        // key change is not visible.
        yield return _textFade.DOFade(0.0f, transitionDuration / 2.0f).WaitForCompletion();

        _text.SetKey(localeKey);

        // The rebuild makes the rect take on the new text's size before it is measured.
        LayoutRebuilder.ForceRebuildLayoutImmediate(_text.transform as RectTransform);

        var textRect = _text.transform as RectTransform;
        Vector2 scaledTextRect = textRect!.rect.size * textRect.localScale;//null forgiving should be fine here
        float newPanelHeight = scaledTextRect.y;
        // Example: a scaled text height of 40 plus padding of 31.5 gives 71.5, which is raised to
        // the 100 minimum.
        float newSize = Mathf.Max(_minDialogHeight, newPanelHeight + CalcPadding());

        // The height tween and the fade-in run together and are not awaited.
        _dialog.DOSizeDeltaY(newSize, transitionDuration / 2.0f);
        _textFade.DOFade(1.0f, transitionDuration / 2.0f);

        _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.MenuSelect);
    }

    public virtual IEnumerator RunBlockingRoutine()
    {
        _clickPanel.GetComponent<Button>().interactable = true;
        _tapToContinue.gameObject.SetActive(true);
        yield return new WaitForSeconds(0.7f);

        // The flag is reset only after the 0.7 s wait, so a CompleteDialog call made during that
        // wait is overwritten.
        _isComplete = false;
        // A loop count of -1 makes the pulse repeat until the DOKill below.
        _tapToContinue.transform.DOScale(1.1f, 0.5f).SetLoops(-1, LoopType.Yoyo);

        while (!_isComplete)
            yield return null;

        _tapToContinue.transform.DOKill();
        _tapToContinue.transform.DOScale(1.0f, 0.1f);
        _clickPanel.GetComponent<Button>().interactable = false;
        _tapToContinue.gameObject.SetActive(false);
    }

    public virtual void CompleteDialog()
    {
        // Sets the flag that RunBlockingRoutine polls each frame, ending its wait on the next
        // frame.
        _isComplete = true;
    }

    public virtual void Show()
    {
        gameObject.SetActive(true);

        _dialogFade.DOKill();
        _dialogFade.DOFade(1, 0.3f).SetEase(Ease.OutSine);
        _textFade.DOFade(1, 0.5f);
        _scrollPanel.transform.DOKill();
        _scrollPanel.DOSizeDelta(_scrollPanelSize, 0.5f).SetEase(Ease.InOutSine);

        _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.ScrollOpen);
    }

    public virtual void Hide(float duration = 0.5f)
    {
        _dialog.transform.DOKill();
        _dialogFade.DOKill();

        _dialogFade.DOFade(0, 0.5f).SetEase(Ease.OutSine);
        _textFade.DOFade(0, 0.5f);
        // Collapses the width to 0, the same state Start leaves it in.
        _scrollPanel.DOSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 0, 0.5f).SetEase(Ease.OutSine);

        _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.MenuClose);
    }

    public virtual IEnumerator DisableDialog()
    {
        this.Hide();

        // 0.7 s outlasts the 0.5 s Hide tweens before the object is deactivated.
        yield return new WaitForSeconds(0.7f);
        this.gameObject.SetActive(false);
        yield return null;
    }

    public virtual void MoveDialog(float yPosPercent, float duration = 0.5f)
    {
        //Perform the move to the spot
        _dialog.DOAnchorMin(new Vector2(0, yPosPercent), duration).SetEase(Ease.OutQuad);
        // Anchors at x 0 and 1 stretch the dialog across the full width at the given height.
        _dialog.DOAnchorMax(new Vector2(1, yPosPercent), duration).SetEase(Ease.OutQuad);
        _dialog.DOPivotY(_dialog.pivot.y, duration).SetEase(Ease.OutQuad);
    }
    public virtual void ExitGame()
    {
        _tutorialUI.ExitGame();
    }
}
