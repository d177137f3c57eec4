/*
 * Desktop variant of the player panel that adds a background fade layer for the highlighted player
 * and ties the name-plate glow to hovering. Awake starts the layer hidden. SetHighlight replaces
 * the base behaviour, fading the layer to 0.9 or fading it out and deactivating it once done. The
 * hover overrides run the base logic first, then set the glow.
 */
using System;
using DG.Tweening;
using Game.CoreLogic;
using Game.UI;
using Facepunch.Steamworks;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class PlayerHUDDesktop : PlayerHUD
{
    [SerializeField] private CanvasGroup _panelBackFade;

    private void Awake()
    {
        _panelBackFade.alpha = 0;
        _panelBackFade.gameObject.SetActive(false);
    }

    public override void StartHoverOver(Card card)
    {
        base.StartHoverOver(card);
        // Repeats the same CanUse check as the base method, so the plate glows exactly when the
        // hover highlight applies.
        _namePlate.SetGlowing(card.Data.Behaviour.CanUse(_localisation, _gameState.Round.CurrentPlayer, Array.IndexOf(_gameState.Players, Player), _gameState).canUse);
    }

    public override void EndHoverOver()
    {
        base.EndHoverOver();
        _namePlate.SetGlowing(false);
    }

    /// <summary>
    /// Does not call the base, so the name-plate glow and avatar pulse of PlayerHUD.SetHighlight
    /// are not used here.
    /// </summary>
    public override void SetHighlight(bool highlighted)
    {
        if (highlighted)
        {
            _panelBackFade.DOKill();
            _panelBackFade.gameObject.SetActive(true);
            _panelBackFade.DOFade(0.9f, 0.5f).SetEase(Ease.OutSine);
        }
        else
        {
            _panelBackFade.DOKill();
            _panelBackFade.DOFade(0f, 0.5f).SetEase(Ease.OutSine).OnComplete(() =>
            {
                _panelBackFade.gameObject.SetActive(false);
            });
        }
    }
}
