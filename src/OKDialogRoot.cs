/*
 * Shows a one-button message dialog. RunDialogRoutine clears the completion flag and fills the
 * texts, hiding the title when it is null or empty. It animates the dialog in, waits until
 * CloseDialog sets _completed, then animates it out. Enter or keypad Enter also closes it, but
 * only after the slide-in tween finishes and sets _ready. These tweens and the final wait use
 * scaled time.
 */
using System.Collections;
using DG.Tweening;
using Shared.Scripts;
using Shared.Scripts.UI;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using Zenject;

public class OKDialogRoot : SceneRoot
{
    [SerializeField, Required] private TMP_Text _title;
    [SerializeField, Required] private TMP_Text _message;

    [SerializeField, Required] private CanvasGroup _fade;
    [SerializeField, Required] private CanvasGroup _dialog;

    private Vector2 _outPos = new Vector2(0,255);
    private Vector2 _inPos = new Vector2(0,20);

    private bool _completed;
    private bool _ready;

    public void Awake()
    {
        gameObject.SetActive(false);
    }

    private void Update()
    {
        if (_ready)
        {
            // Ignored until the slide-in completes, so a key press during the entrance cannot
            // close the dialog.
            if (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return))
            {
                CloseDialog();
            }
        }
    }

    public IEnumerator RunDialogRoutine(string title, string message)
    {
        _completed = false;
        _title.text = title;
        _title.gameObject.SetActive(!string.IsNullOrEmpty(title));
        _message.text = message;

        _fade.alpha = 0;
        _dialog.alpha = 0;
        _dialog.transform.localPosition = _outPos;
        gameObject.SetActive(true);
        
        _fade.DOFade(1f, .3f);

        _dialog.DOFade(1f, .3f);
        _dialog.transform.DOLocalMove(_inPos, 0.5f, false).SetEase(Ease.OutBack).OnComplete(() => { _ready = true;});

        while (!_completed)
            yield return null;
        
        _fade.DOFade(0f, .3f);
        
        _dialog.DOFade(0f, .3f);
        _dialog.transform.DOLocalMove(_outPos, 0.2f, false).SetEase(Ease.InSine);

        yield return new WaitForSeconds(0.3f);
    }

    public void CloseDialog()
    {
        // Clearing _ready stops Update from reacting to Enter until the next slide-in completes.
        _ready = false;
        _completed = true;
    }
}
