/*
 * Shows a yes/no dialog, optionally with a cancel button, and reports the choice through an
 * AsyncTask<bool>. The caller runs DialogRoutine as a coroutine. It fills the texts, fades and
 * slides the dialog in, then polls _completed each frame until ChooseYes, ChooseNo or Cancel
 * settles the task and sets the flag. It then animates out. All tweens use SetUpdate(true) and the
 * final wait is realtime, so the dialog still animates when Time.timeScale is 0.
 */
using System.Collections;
using DG.Tweening;
using Game.Localisation;
using Shared.Scripts;
using Shared.Scripts.UI;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class ChoiceDialogRoot : SceneRoot
{
    [Inject]
    private LLLocalisationService _localisation;
    
    [SerializeField, Required] private TMP_Text _title;
    [SerializeField, Required] private TMP_Text _message;
    [SerializeField, Required] private TMP_Text _yesLabel;
    [SerializeField, Required] private TMP_Text _noLabel;
    [SerializeField, Required] private GameObject _cancelBtn;

    [SerializeField, Required] private CanvasGroup _fade;
    [SerializeField, Required] private CanvasGroup _dialog;

    /// <summary>
    /// Hidden position sits at y 255 above the resting position at y 20; both are local positions
    /// of the dialog.
    /// </summary>
    private Vector2 _outPos = new Vector2(0,255);
    private Vector2 _inPos = new Vector2(0,20);

    private bool _completed;
    private AsyncTask<bool> _result;

    public void Awake()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// DialogRoutine never clears _completed itself, so this must run before the dialog is shown
    /// again, or the wait loop exits at once.
    /// </summary>
    public void Reset()
    {
        _completed = false;
    }

    public IEnumerator DialogRoutine(AsyncTask<bool> result, string title, string message, string yesStr = null, string noStr = null, bool cancellable = false)
    {
        _result = result;
        // Null labels fall back to the localised common yes/no strings; an empty string is kept as
        // given.
        if (yesStr == null)
            yesStr = _localisation.GetText("ui_common_yes");
        if (noStr == null)
            noStr = _localisation.GetText("ui_common_no");

        _title.text = title;
        _message.text = message;
        _yesLabel.text = yesStr;
        _noLabel.text = noStr;
        _cancelBtn.SetActive(cancellable);

        _fade.alpha = 0;
        _dialog.alpha = 0;
        _dialog.transform.localPosition = _outPos;
        gameObject.SetActive(true);
        
        _fade.DOFade(1f, .3f).SetUpdate(true);
        _dialog.DOFade(1f, .3f).SetUpdate(true);
        _dialog.transform.DOLocalMove(_inPos, 0.5f, false).SetEase(Ease.OutBack).SetUpdate(true);
        
        // Polls once per frame; the result task is already settled by the time this loop ends.
        while (!_completed)
        {
            yield return null;
        }
        
        _fade.DOFade(0f, .3f).SetUpdate(true);
        _dialog.DOFade(0f, .3f).SetUpdate(true);
        _dialog.transform.DOLocalMove(_outPos, 0.2f, false).SetEase(Ease.InSine).SetUpdate(true);
        // Realtime wait matches the 0.3 s fades and ignores time scale, like the tweens above.
        yield return new WaitForSecondsRealtime(0.3f);
    }

    public void ChooseYes()
    {
        // The task is completed before the flag is set, so the result is available before the exit
        // animation starts.
        _result.Complete(true);
        _completed = true;
    }

    public void ChooseNo()
    {
        _result.Complete(false);
        _completed = true;
    }

    public void Cancel()
    {
        _result.Cancel();
        _completed = true;
    }
}
