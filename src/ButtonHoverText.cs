/*
 * Zeroes a label's scale and alpha on Awake, then ShowText and HideText tween both together to
 * full or zero over 0.3 seconds with OutSine easing.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

public class ButtonHoverText : MonoBehaviour
{
	[SerializeField] private TextMeshProUGUI _buttonText;

	private void Awake()
	{
		_buttonText.transform.localScale = Vector3.zero;
		_buttonText.alpha = 0;
	}

	public void ShowText()
	{
		_buttonText.transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutSine);
		_buttonText.DOFade(1, 0.3f).SetEase(Ease.OutSine);
	}

	public void HideText()
	{
		_buttonText.transform.DOScale(Vector3.zero, 0.3f).SetEase(Ease.OutSine);
		_buttonText.DOFade(0, 0.3f).SetEase(Ease.OutSine);
	}
}
