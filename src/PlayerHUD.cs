/*
 * Drives one player's on-screen panel during a match: name, avatar, score pins, hand-size display,
 * discard pile and end-of-round result panel. Mount must run first, because it caches the game
 * state, controller and localisation service that every later call reads, and it writes the
 * avatar's win, lose and out-of-round sprites back into the player's config entry. Coroutine
 * methods such as AddDiscarded, AnimateCardDraw and the ShowResult methods are yielded by callers
 * so their animations play in sequence. Hover and highlight methods start DOTween tweens and
 * return at once. Reset restores the panel for a new round.
 */
using System.Collections;
using PureMVC.Interfaces;
using Shared.Scripts.UI;
using Game.CoreLogic;
using Game.Localisation;
using Game.UI;
using Game.UI.Gameplay;
using Facepunch.Steamworks;
using Shared.Scripts;
using Sirenix.OdinInspector;
using LoveLetter.Scenes;
using Game;
using System;
using ModestTree;
using DG.Tweening;
using LoveLetter.Scripts.Audio;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Zenject;

public class PlayerHUD : MonoBehaviour, ILanguageChangedListener
{
    [SerializeField, Required] private PinCounterHUD _pinCounter;
    [SerializeField, Required] private TMP_Text _name;
    [SerializeField, Required] private LLFontStyler _nameStyler;
    [SerializeField, Required] private SpriteCollection _avatarSprites;
    
    [SerializeField, Required] private Image _avatar;
    [SerializeField, Required] protected GlowImage _namePlate;
    [SerializeField, Required] private PlayerDiscardHUD _discardPile;
    [SerializeField, Required] protected Image _panelBack;
    [SerializeField, Required] protected CanvasGroup _panelBackHighlight;
    [SerializeField, Required] private CanvasGroup _canvasGroup;
    
    [SerializeField, Required] private PlayerResultPanel _resultPanel;
    [SerializeField, Required] public PlayerCardsHUD playerCardsHUD;
    [SerializeField, Required] public RectTransform activePlayerTokenAnchor;
    [SerializeField, Required] public PlayerTauntBubble _tauntBubble;
    [SerializeField, Required] public RectTransform HelpBarAnchor;
    [SerializeField, Required] private CanvasGroup _cardDrawTemplate;
    [SerializeField, Required] private OutOfRoundUI _outOfRound;
    
    [Header("FX")] 
    [SerializeField, Required] private ParticleSystem _sealSmashParticle;

    /// <summary>
    /// Zenject container used to spawn the flying card copies, so that injected fields on the
    /// template get filled.
    /// </summary>
    [Inject] private DiContainer _diContainer;
    [Inject] private LLSFXService _sfx;
    public int PlayerIdx { get; private set; }
    public Player Player => _player;
    private Player _player;
    protected Assets.Game.CoreLogic.GameState _gameState;
    protected GameController _gameController;
    protected LLLocalisationService _localisation;

    /// <summary>
    /// Last out-of-round state seen by AddDiscarded. The knockout animation plays only when the
    /// player's flag differs from this value, so it runs once per change. Reset sets it back to
    /// false.
    /// </summary>
    private bool _lastOutOfRound;
    
    /// <summary>
    /// Takes the player at playerIdx from gameState.Players and the config entry at the same index.
    /// That entry's playerIconIndex picks the avatar and the three outcome sprites. The highlight
    /// layer starts at alpha 0 so hovering can fade it in.
    /// </summary>
    public void Mount(int playerIdx, GameController gameController, Assets.Game.CoreLogic.GameState gameState, LLLocalisationService localisation)
    {
        _gameState = gameState;
        _gameController = gameController;
        _localisation = localisation;
        PlayerIdx = playerIdx;
        _player = gameState.Players[playerIdx];
        _pinCounter.Mount(gameState.Config);
        _discardPile.Mount();
        _resultPanel.Mount();
        activePlayerTokenAnchor.gameObject.SetActive(false);
        playerCardsHUD.UpdateDisplay(_player.GetNumCards());
        // This call depends on _gameController and PlayerIdx being set above; otherwise it returns
        // without writing a name.
        OnLanguageChanged();
        _avatar.sprite = _avatarSprites.GetSpriteFromIndex(gameState.Config.Players[playerIdx].playerIconIndex);
        gameState.Config.Players[playerIdx].WinSprite = _avatarSprites.GetWinnerSpriteFromIndex(gameState.Config.Players[playerIdx].playerIconIndex);
        gameState.Config.Players[playerIdx].LoseSprite = _avatarSprites.GetLoserSpriteFromIndex(gameState.Config.Players[playerIdx].playerIconIndex);
        gameState.Config.Players[playerIdx].OutOfRoundSprite = _avatarSprites.GetOutOfRoundSpriteFromIndex(gameState.Config.Players[playerIdx].playerIconIndex);
        _panelBackHighlight.alpha = 0f;
    }

    public void UpdateScore()
    {
        _pinCounter.PinCount = _player.Score;
    }
    
    /// <summary>
    /// Undoes what SetOutOfRound changed (dimmed panel, out-of-round sprite) and clears the discard
    /// pile and result panel for the next round.
    /// </summary>
    public void Reset()
    {
        _discardPile.Reset();
        _discardPile.SetVisible(true);
        _discardPile.ToggleDisableDiscardViewing(false);
        _resultPanel.Hide();
        _avatar.sprite = _avatarSprites.GetSpriteFromIndex(_gameState.Config.Players[PlayerIdx].playerIconIndex);
        _lastOutOfRound = false;
        _canvasGroup.alpha = 1f;
        playerCardsHUD.UpdateDisplay(_player.GetNumCards());
    }

    /// <summary>
    /// skipAnim overrides animate. If the player went out of round since the last call, the
    /// knockout sequence finishes before the card reaches the discard pile. When animating, the
    /// last card in the hand display is hidden so the card appears to leave the hand.
    /// </summary>
    public IEnumerator AddDiscarded(Card card, MoveInfoConfig discardInfoConfig, bool animate, KnownCardCountsLookup known, bool fromLocalHuman, bool skipAnim)
    {
        if (skipAnim)
        {
            animate = false;
        }

        if (_lastOutOfRound != _player.OutOfRound)
        {
            _lastOutOfRound = _player.OutOfRound;
            yield return SetOutOfRound(skipAnim);
        }

        if (animate)
        {
            playerCardsHUD.GetLastCard().gameObject.SetActive(false);
        }
        yield return _discardPile.AddCard(card, discardInfoConfig, animate, known, fromLocalHuman);
    }

    /// <summary>
    /// Scales the avatar up and shakes it, then plays the knockout sound and a tinted particle
    /// burst, and swaps in the out-of-round sprite. DOKill stops any avatar tween still running
    /// before the punch. After a 0.2 s pause the panel fades to half opacity without waiting.
    /// </summary>
    private IEnumerator SetOutOfRound(bool skipAnim)
    {
        playerCardsHUD.UpdateDisplay(_player.GetNumCards());
        _avatar.rectTransform.DOScale(1.4f, 0.6f);
        yield return _avatar.rectTransform.DOTweenShake(5f, 15f, 90f, true, 3).EnableFastMode().WaitForCompletion();
        _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.PlayerKnockedOut);
        var particle = UIUtils.PlayParticle(_sealSmashParticle, _avatar.transform.parent, _avatar.transform.position, true);
        var mainParticle = particle.main;
        // The tint is looked up by PlayerIdx, while the sprite below is chosen by the config's
        // playerIconIndex.
        mainParticle.startColor = new ParticleSystem.MinMaxGradient(_avatarSprites.GetPlayerColourFromIndex(PlayerIdx));
        _avatar.sprite = _avatarSprites.GetOutOfRoundSpriteFromIndex(_gameState.Config.Players[PlayerIdx].playerIconIndex);
        _avatar.rectTransform.DOKill();
        yield return _avatar.rectTransform.DOTweenPunch(Vector3.one, 0.7f, 1.8f).WaitForCompletion();
        yield return new WaitForSeconds(0.2f);
        _canvasGroup.DOFade(0.5f, 0.3f);
    }

    
    
    /// <summary>
    /// Spawns a copy of the card template and hides the first empty hand slot while the deck
    /// display flies the copy to that slot's position and rotation. Scale is slot size divided by
    /// template size; for example, an 80x120 slot and a 160x240 template give 0.5. skipAnim cuts
    /// the flight from 0.6 s to 0.1 s. The copy then fades over 0.3 s and is destroyed, and the
    /// slot is shown again straight away.
    /// </summary>
    public IEnumerator AnimateCardDraw(DeckDisplay deckDisplay, int deckCardIdx, bool skipAnim)
    {
        var cardDrawObj = _diContainer.InstantiatePrefabForComponent<CanvasGroup>(_cardDrawTemplate, _cardDrawTemplate.transform.parent);
        cardDrawObj.gameObject.SetActive(true);
        RectTransform cardTransform = cardDrawObj.transform as RectTransform;
        RectTransform emptyCardSlot = playerCardsHUD.GetFirstEmptyCard();
        emptyCardSlot.gameObject.SetActive(false);
        Vector2 cardTargetScale = emptyCardSlot.rect.size / (cardTransform).rect.size;

        yield return deckDisplay.AnimateCardDraw(cardDrawObj, deckCardIdx, emptyCardSlot.position,
            emptyCardSlot.eulerAngles, cardTargetScale, skipAnim ? 0.1f : 0.6f);
        
        cardDrawObj.DOFade(0f, 0.3f).OnComplete(() =>
        {
            Destroy(cardDrawObj.gameObject);
        });
        emptyCardSlot.gameObject.SetActive(true);
    }

    /// <summary>
    /// Killing earlier avatar tweens first stops scale tweens from stacking. The pulse goes to 1.1
    /// and back to 1 over 0.2 s in total, and only when turning the highlight on.
    /// </summary>
    public virtual void SetHighlight(bool highlighted)
    {
        _namePlate.SetGlowing(highlighted);

        if (!highlighted)
            return;

        _avatar.transform.DOKill();
        _avatar.transform.DOScale(1.1f, 0.1f).OnComplete(() =>
        {
            _avatar.transform.DOScale(1f, 0.1f);
        });
    }

    /// <summary>
    /// Asks the card's behaviour whether the current player can use it on this player, identified
    /// by its index in gameState.Players. Only a usable result fades in the highlight and enlarges
    /// the avatar to 1.18.
    /// </summary>
    public virtual void StartHoverOver(Card card)
    {
        Game.CoreLogic.Cards.CanUseResult result = card.Data.Behaviour.CanUse(_localisation, _gameState.Round.CurrentPlayer, Array.IndexOf(_gameState.Players, Player), _gameState);
        if (result.canUse)
        {
            _panelBackHighlight.DOKill();
            _panelBackHighlight.DOFade(1f, 0.2f).SetEase(Ease.OutSine);
            _avatar.transform.DOKill();
            _avatar.transform.DOScale(1.18f, 0.1f);
        }
    }

    /// <summary>
    /// Runs whether or not StartHoverOver highlighted anything, returning alpha and scale to their
    /// resting values.
    /// </summary>
    public virtual void EndHoverOver()
    {
        _panelBackHighlight.DOKill();
        _panelBackHighlight.DOFade(0f, 0.3f);
        _avatar.transform.DOKill();
        _avatar.transform.DOScale(1f, 0.2f);
    }

    /// <summary>
    /// The target tint is white when active is true and 0.2 grey otherwise; the avatar colour
    /// tweens to it over 0.3 s.
    /// </summary>
    public IEnumerator SetInactive(bool active)
    {
        float colour = active ? 1f : 0.2f; 
        var newColour = new Color(colour, colour, colour);
        
        if (_avatar.color.ToString() == newColour.ToString())
        {
            yield return null;
        }
        
        yield return _avatar.DOColor(newColour, 0.3f);
    }
    
    public IEnumerator ShowResultHand(PlayerResultData playerResult)
    {
        playerCardsHUD.UpdateDisplay(Player.GetNumCards());
        yield return _resultPanel.ShowHand(_player.GetRemainingCard(), playerResult, playerCardsHUD, _gameState);
    }

    public IEnumerator ShowResultHandLocal(PlayerResultData playerResult, PlayerHand playerHand)
    {
        playerCardsHUD.UpdateDisplay(Player.GetNumCards());
        yield return _resultPanel.ShowHandLocal(playerHand, _player.GetRemainingCard(), playerResult, playerCardsHUD, _gameState);
    }

    public IEnumerator ShowResultPosition(PlayerResultData playerResult)
    {
        yield return _resultPanel.ShowPosition(playerResult, _gameState);
    }

    /// <summary>
    /// The discard score runs as its own coroutine alongside the discard-pile reveal, so the caller
    /// waits only on the reveal.
    /// </summary>
    public IEnumerator ShowResultDiscardScore(PlayerResultData playerResult)
    {
        StartCoroutine(_resultPanel.ShowDiscardScore(playerResult));
        yield return _discardPile.AnimateShowCards();
    }
    
    public void ShowTaunt(TauntConfig taunt)
    {
        _tauntBubble.ShowTaunt(taunt);
    }

    public void UpdateStars(KnownCardCountsLookup known, Card oldCard)
    {
        _discardPile.UpdateStars(known, oldCard);
    }

    public PlayerDiscardHUD GetDiscardHUD()
    {
        return _discardPile;
    }

    /// <summary>
    /// Scales the whole HUD between its size and 1.1 indefinitely; StopHighlightHUD kills that loop
    /// and returns the scale to 1.
    /// </summary>
    public void HighlightHUD() 
    {
        transform.DOScale(1.1f, 0.5f).SetLoops(-1, LoopType.Yoyo);
    }

    public void StopHighlightHUD() 
    {
        transform.DOKill();
        transform.DOScale(1, 0.1f);
    }

    public void HighlightHeartContainer()
    {
        _pinCounter.ToggleHighlightCounters(true);
    }

    public void StopHighlightHeartContainer()
    {
        _pinCounter.ToggleHighlightCounters(false);
    }

    /// <summary>
    /// Appends the localised AI suffix in parentheses only if the name does not already end with
    /// it, so repeated calls neither duplicate the suffix nor repeat the taunt.
    /// </summary>
    public void BecomeAI()
    {
        string replaceWith = " (" + _localisation.GetText("gameconfig_ai") + ")";
        if (_name.text.Length < replaceWith.Length || !_name.text.EndsWith(replaceWith))
        {
            _name.text += replaceWith;
            AI.TauntOnReplaceHuman(Player, PlayerIdx, gameObject);
        }
    }

    /// <summary>
    /// Picks the name by priority. The local human gets the localised "you" text, and their
    /// hand-count display is hidden. Otherwise a non-null configured name is used and restyled.
    /// Failing that, the remote-human or agent text is used with {n} replaced by PlayerIdx, so
    /// index 2 becomes "2".
    /// </summary>
    public void OnLanguageChanged()
    {
        if (_gameController == null)
        {
            return;
        }
        if (_gameController.IsLocalHuman(PlayerIdx))
        {
            _name.text = _localisation.GetText("name_you");
            playerCardsHUD.gameObject.SetActive(false);
        }
        else if (_gameState.Config.Players[PlayerIdx].playerName != null)
        {
            _name.text = _gameState.Config.Players[PlayerIdx].playerName;
            _nameStyler.UpdateStyle();
        }
        else if (_gameController.IsRemoteHuman(PlayerIdx))
        {
            _name.text = _localisation.GetText("name_human").Replace("{n}", PlayerIdx.ToString());
        }
        else
        {
            _name.text = _localisation.GetText("name_agent").Replace("{n}", PlayerIdx.ToString());
        }
    }
}
