using Shared.Scripts;
using Shared.Scripts.Localize;
using Shared.Scripts.UI;
using System.Collections;
using DG.Tweening;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runs in edit mode as well, so the curve is also applied while the banner is laid out in the
/// editor.
/// </summary>
[ExecuteInEditMode]
public class UIBanner : MonoBehaviour, ICustomLayoutElement, ILanguageChangedListener
{
	[SerializeField]
	[Required]
	TextMeshProUGUI _bannerText;
	
	CanvasGroup _bannerFade;

	[SerializeField]
	public AnimationCurve textCurve = new AnimationCurve(
		new Keyframe(0, 0, 0, 4f),
		new Keyframe(.5f, 1), 
		new Keyframe(1, 0, -4f, 0)
	);
	
	public float curveScale = 18f;

	bool _textUpdated;

	void Start()
	{
		// The fade group is found or added only here, so FadeIn and FadeOut depend on Start having
		// run.
		_bannerFade = gameObject.GetComponent<CanvasGroup>();
		if (_bannerFade == null)
		{
			_bannerFade = gameObject.AddComponent<CanvasGroup>();
		}
	}

    void OnEnable()
    {
		UpdateText();
    }
	
	public void DoLayout()
    {
		UpdateText();
	}

	public void SetText(string text)
	{
		if (text == null)
		{
			text = string.Empty;
		}
		_bannerText.SetText(text);
		
		UpdateText();
	}

    void OnTransformParentChanged()
    {
	    // Sets the flag at once so this frame's LateUpdate bends the text, and again after the two
	    // frame wait.
	    UpdateText(true);
    }

	
    public void UpdateText(bool sameFrame = false)
    {
	    if (!isActiveAndEnabled)
	    {
		    // A coroutine cannot start on an inactive object, so this runs only up to the first
		    // yield: the font styler is refreshed but no curve is applied.
		    DoUpdateText().MoveNext();
		    return;
	    }
	    StartCoroutine(DoUpdateText(sameFrame));
    }
	
    IEnumerator DoUpdateText(bool sameFrame = false)
    {
	    // If the text is updated in the same frame there was a text change immediately before
	    // In that case it was probably updated in both cases mid alpha fade, we should update once more when changed
	    // otherwise we are waiting for mesh to update
	    if (sameFrame)
	    {
		    _textUpdated = true;
	    }
	    
	    // Update font styler if any
        var bannerFontStyler = _bannerText.gameObject.GetComponent<Game.Localisation.LLFontStyler>();
        if (bannerFontStyler != null)
        {
            bannerFontStyler.UpdateStyle();
        }

        // Two frames let TextMeshPro rebuild the mesh before LateUpdate bends it.
        yield return new WaitForFrames(2);
		_textUpdated = true;
    }

    void LateUpdate()
    {
        if (_textUpdated)
        {
            // A zero scale skips bending, but the flag is still cleared.
            if (Mathf.Abs(curveScale) > 0)
            {
                UIUtils.CurveText(_bannerText, textCurve, curveScale);
            }

            _textUpdated = false;
        }
    }

    public void OnLanguageChanged()
    {
        UpdateText();
    }


    public Tweener FadeOut(float duration)
    {
	    return _bannerFade.DOFade(0f, duration);
    }

    public Tweener FadeIn(float duration)
    {
	    return _bannerFade.DOFade(1f, duration);
    }
}
