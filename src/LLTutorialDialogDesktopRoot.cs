/*
 * Desktop version of the tutorial dialog, which opens and closes the scroll by scaling it between
 * zero and full size instead of resizing its width. MoveDialogWithX either makes a plain vertical
 * move or, when the horizontal anchor changes, collapses the scroll, tweens the anchors and pivot,
 * and then expands it again.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class LLTutorialDialogDesktopRoot : LLTutorialDialogRoot
{
    public override void Init(Game.Tutorial.TutorialUI tutorialUI)
    {
        _tutorialUI = tutorialUI;
    }

    protected override void Start()
    {
        _textFade.alpha = 0;
        _dialogFade.alpha = 0;
        _dialog.GetComponent<Assets.Shared.Scripts.UI.DialogScaler>().DoLayout();
        LayoutRebuilder.ForceRebuildLayoutImmediate(_dialog);
        // The desktop Show scales the scroll and never reads this value.
        _scrollPanelSize = _scrollPanel.sizeDelta;
        // Starts the scroll at zero scale so the first Show grows it to full size.
        _scrollPanel.DOScale(Vector3.zero, 0.0f);
    }

    public override void Show()
    {
        gameObject.SetActive(true);

        _dialogFade.DOKill();
        _dialogFade.DOFade(1, 0.3f).SetEase(Ease.OutSine);
        _textFade.DOFade(1, 0.5f);
        _scrollPanel.transform.DOKill();
        _scrollPanel.DOScale(Vector3.one, 0.5f).SetEase(Ease.InOutSine);
    }

    public override void Hide(float duration = 0.5f)
    {
        _dialog.transform.DOKill();
        _dialogFade.DOKill();

        _dialogFade.DOFade(0, 0.5f).SetEase(Ease.OutSine);
        _textFade.DOFade(0, 0.5f);
        _scrollPanel.DOScale(Vector3.zero, 0.5f).SetEase(Ease.OutSine);
    }

    public override IEnumerator DisableDialog()
    {
        this.Hide();

        // Waits 0.7 s, longer than the 0.5 s Hide tweens, so the fade-out is seen before the
        // object is deactivated.
        yield return new WaitForSeconds(0.7f);
        this.gameObject.SetActive(false);
        yield return null;
    }

    IEnumerator ContractScroll(float duration = 0.3f)
    {
        _dialogFade.DOFade(0, duration).SetEase(Ease.OutSine);
        _textFade.DOFade(0, duration);
        var contractScrollTween = _scrollPanel.DOScale(Vector3.zero, duration).SetEase(Ease.OutSine);

        // Only the scale tween is awaited; the fades run for the same duration alongside it.
        yield return contractScrollTween.WaitForCompletion();
    }
    IEnumerator ExpandScroll(float duration = 0.3f)
    {
        _dialogFade.DOFade(1, duration).SetEase(Ease.OutSine);
        _scrollPanel.DOScale(Vector3.one, duration).SetEase(Ease.InOutSine);

        // Yields a single frame, so callers resume while the expansion is still running.
        yield return null;
    }

    public IEnumerator MoveDialogWithX(float yPosPercent, float xPosPercent = -1.0f, float pivotX = -1.0f)
    {
        // -1 means there is no horizontal target. In that case, or when both x anchors already
        // equal the target (anchors 0.5 and 0.5 with xPosPercent 0.5), only a vertical move is
        // made.
        if (xPosPercent == -1.0f || (_dialog.anchorMin.x == xPosPercent && _dialog.anchorMax.x == xPosPercent))
        {
            MoveDialog(yPosPercent);
            yield break;
        } 
        //First hide our text
        yield return ContractScroll();
        
        if (xPosPercent != -1.0f)
        {
            // Starts a quick 0.1 s vertical move and waits a frame before the anchors are tweened
            // to the combined target.
            MoveDialog(yPosPercent, 0.1f);
            yield return null;
        }

        Tween anchorMin = _dialog.DOAnchorMin(new Vector2(xPosPercent, yPosPercent), 0.2f).SetEase(Ease.OutQuad);
        Tween anchorMax = _dialog.DOAnchorMax(new Vector2(xPosPercent, yPosPercent), 0.2f).SetEase(Ease.OutQuad);
        // Pivot y is always set to 1, the top edge; pivot x falls back to 1 when pivotX is -1.
        Tween pivot = pivotX != -1.0f ? _dialog.DOPivot(new Vector2(pivotX, 1f), 0.2f).SetEase(Ease.OutQuad) : _dialog.DOPivot(new Vector2(1f, 1f), 0.2f).SetEase(Ease.OutQuad);

        yield return anchorMin.WaitForCompletion();
        yield return anchorMax.WaitForCompletion();
        yield return pivot.WaitForCompletion();

        yield return ExpandScroll();
    }

    public override void MoveDialog(float yPosPercent, float duration = 0.8f)
    {
        // Keeps each x anchor and changes only y, unlike the base version, which stretches the
        // dialog from 0 to 1.
        _dialog.DOAnchorMin(new Vector2(_dialog.anchorMin.x, yPosPercent), duration).SetEase(Ease.OutQuad);
        _dialog.DOAnchorMax(new Vector2(_dialog.anchorMax.x, yPosPercent), duration).SetEase(Ease.OutQuad);
        _dialog.DOPivotY(_dialog.pivot.y, duration).SetEase(Ease.OutQuad);
    }
}
