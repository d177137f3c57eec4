/*
 * Shows one pin per token needed to win, lit for tokens earned, and animates each pin as it
 * lights. Mount hides surplus pins, freezes the layout and resets the count. Setting PinCount
 * refreshes every sprite, and an idle coroutine ripples the lit pins now and then.
 */
using System.Collections;
using DG.Tweening;
using Game.CoreLogic;
using LoveLetter.Scripts.Audio;
using Shared.Scripts.UI;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Random = UnityEngine.Random;

public class PinCounterHUD : MonoBehaviour
{
	[SerializeField] Sprite _onSprite;
	[SerializeField] Sprite _offSprite;
	[SerializeField] Image[] _pins;
	[SerializeField] HorizontalLayoutGroup _layout;
	[SerializeField] ParticleSystem _heartEarnedParticle;

	[Inject] private LLSFXService _sfx;

	public int PinCount
	{
		get { return _pinCount; }
		set
		{
			_pinCount = value;
			UpdatePinSprites();
		}
	}
	private int _pinCount;
	
	public void Start()
	{
		StartCoroutine(IdleAnimRoutine());
	}
	
	public void Mount(GameConfig config)
	{
		var goalPins = config.TokensToWin;
		for (int i = goalPins; i < _pins.Length; ++i)
		{
			_pins[i].gameObject.SetActive(false);
		}
		
		PinCount = 0;
		
		LayoutRebuilder.ForceRebuildLayoutImmediate(_layout.transform as RectTransform);
		// The layout is frozen after one rebuild, so SetAsLastSibling, which draws a growing pin
		// on top, does not move the pins.
		_layout.enabled = false;
	}
	
	private void UpdatePinSprites()
	{
		for (int i = 0; i < _pins.Length; ++i)
		{
			var target = i < _pinCount ? _onSprite : _offSprite;
			
			// Only an off-to-on change plays the pop, sound and particle; a pin turning off just
			// swaps its sprite.
			if (target == _onSprite && _pins[i].sprite != target)
			{
				var pin = _pins[i].rectTransform;
				pin.DOKill();
				pin.SetAsLastSibling();
				pin.localScale = Vector3.zero;
				
				pin.DOScale(2f, 0.3f).OnComplete(() => pin.DOScale(1f, 0.2f).SetDelay(0.1f));
				_sfx.PlayEffect(LLSFXRepo.EventSoundEffect.GainHeart);
				
				UIUtils.PlayParticle(_heartEarnedParticle, pin.parent, pin.localPosition, false);
			}
			
			_pins[i].sprite = target;
		}
	}

	private IEnumerator IdleAnimRoutine()
	{
		while (true)
		{
			// rare anim
			yield return new WaitForSeconds(Random.Range(10, 20));
			yield return RipplePins();
		}
	}

	private IEnumerator RipplePins()
	{
		foreach (var pin in _pins)
		{
			if (pin.sprite != _onSprite) { continue; }

			var pinTransform = pin.rectTransform;
			pinTransform.DOScale(1.5f, 0.3f).SetUpdate(true).OnComplete(() => pinTransform.DOScale(1f, 0.2f).SetUpdate(true));
			// Lit pins grow to 1.5 and back in turn, each starting 0.1 s after the previous one.
			yield return new WaitForSeconds(0.1f);
		}
	}

	public RectTransform GetPin(int idx)
	{
		return _pins[idx].rectTransform;
	}

	public void ToggleHighlightCounters(bool highlight)
	{
		if (highlight)
		{
			_layout.transform.DOScale(1.1f, .5f).SetLoops(-1, LoopType.Yoyo);
		}
		else
		{
			_layout.transform.DOKill();
			_layout.transform.DOScale(1f, .1f);
		}
	}
}
