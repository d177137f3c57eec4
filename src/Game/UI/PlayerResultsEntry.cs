/*
 * Animates one player's row on the results screen. Init fills names, sprites and zeroed score
 * labels and sets each animated element to its starting pose; AnimateScore then plays the reveal.
 * AnimateScore fades the panel in, starts the round-score and accolade counts as parallel
 * coroutines, turns the banner flat, adds extra decorations for the first-place row, then counts
 * the position score and the total. The total is the round score plus the position score plus the
 * accolade score, and only the local player's total is sent to the leaderboard.
 */
using System.Collections;
using Assets.Game.CoreLogic;
using DG.Tweening;
using Game.CoreLogic;
using Game.Localisation;
using LoveLetter.Scripts.Audio;
using Shared.Scripts;
using Shared.Scripts.Achievements;
using Shared.Scripts.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Game.UI
{
    public class PlayerResultsEntry : MonoBehaviour
    {
        [Inject] private LLLocalisationService _localisation;
        [Inject] private LLSFXService _sfx;

        [SerializeField] private SpriteCollection _playerSprites;

        [SerializeField] private CanvasGroup _panelFade;
        [SerializeField] private CanvasGroup _placeholderPanelFade;

        [Header("Elements")]
        [SerializeField] private Image _playerIcon;
        [SerializeField] private ResultsAccoladeDisplay _accoladesDisplay;
        [SerializeField] private RectTransform _banner;
        [SerializeField] private Image _bannerImage;
        [SerializeField] private Image _avatarBannerImage;
        [SerializeField] private PinCounterHUD _roundCounterHud;
        [SerializeField] private TextMeshProUGUI _playerNameLabel;
        [SerializeField] private TextMeshProUGUI _roundScoreLabel;
        [SerializeField] private TextMeshProUGUI _accoladesScoreLabel;
        [SerializeField] private TextMeshProUGUI _positionLabel;
        [SerializeField] private TextMeshProUGUI _positionScoreLabel;
        [SerializeField] private TextMeshProUGUI _totalScoreLabel;
        [SerializeField] private GameObject _topDecoration;

        [Header("Win Anim")]
        [SerializeField] private CanvasGroup _winnerStars;
        [SerializeField] private CanvasGroup _winnerDecoLeft;
        [SerializeField] private CanvasGroup _winnerDecoRight;

        [Header("FX")]
        [SerializeField] private ParticleSystem _heartIdleParticle;
        [SerializeField] private ParticleSystem _winnerIdleParticle;

        /// <summary>
        /// Zero-based finishing place; 0 is the winner and selects the winner sprite, the winner
        /// effects and no top decoration.
        /// </summary>
        private int _positionIdx;
        private Player _player;
        private GamePlayerConfig _playerConfig;
        private GameState _gameState;
        /// <summary>
        /// Set for this device's own player; it controls the name label and whether the total is
        /// published.
        /// </summary>
        private bool _isLocal;

        public void Init(int playerIdx, int positionIdx, GameState gameState, bool isLocalPlayer)
        {
            _player = gameState.Players[playerIdx];
            _playerConfig = gameState.Config.Players[playerIdx];
            _positionIdx = positionIdx;
            _gameState = gameState;
            _isLocal = isLocalPlayer;

            _roundCounterHud.Mount(_gameState.Config);

            _playerIcon.sprite = _positionIdx == 0
                ? _playerSprites.GetWinnerSpriteFromIndex(playerIdx)
                : _playerSprites.GetSpriteFromIndex(playerIdx);

            _playerNameLabel.text = isLocalPlayer ? _localisation.GetText("name_you") : _playerConfig.playerName;
            // Position 0 reads the key results_position_1, position 1 reads results_position_2,
            // and so on.
            _positionLabel.text = _localisation.GetText("results_position_" + (positionIdx + 1));

            //reset labels to 0
            _accoladesScoreLabel.text = "+0";
            _roundScoreLabel.text = "+0";
            _positionScoreLabel.text = "+0";

            _bannerImage.sprite = _playerSprites.GetBannerSpriteFromIndex(playerIdx);
            _avatarBannerImage.sprite = _playerSprites.GetSmallBannerSpriteFromIndex(playerIdx);

            _accoladesDisplay.Init(_player);

            //init anim positions
            _panelFade.alpha = 0f;
            _placeholderPanelFade.alpha = 1f;
            // The banner starts turned 90 degrees about X, so it is edge-on, and AnimateScore
            // rotates it back to zero.
            _banner.eulerAngles = new Vector3(90f, 0, 0);
            // The top decoration appears on every row except the winner's.
            _topDecoration.SetActive(positionIdx != 0);

            _winnerStars.alpha = 0f;
            _winnerDecoRight.alpha = 0f;
            _winnerDecoLeft.alpha = 0f;
        }

        /// <summary>
        /// Stages are staggered with fixed waits. The round-score and accolade coroutines are
        /// started but not awaited, so they keep counting while the banner and winner effects play.
        /// </summary>
        public IEnumerator AnimateScore(LeaderboardService leaderboard)
        {
            int numPlayers = _gameState.Config.Players.Length;
            bool online = _gameState.Config.GameType == GameConfig.eGameType.Network;

            float fadeDuration = 0.8f;
            _panelFade.DOFade(1f, fadeDuration).SetEase(Ease.OutSine);
            _placeholderPanelFade.DOFade(0f, fadeDuration).SetEase(Ease.OutSine)
                .OnComplete(() => _placeholderPanelFade.gameObject.SetActive(false));
            UIUtils.DOTweenPunch(_panelFade.transform, fadeDuration, 1.3f);
            _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.ResultEntryShown);
            yield return new WaitForSeconds(0.3f);

            StartCoroutine(AnimateRoundScore(numPlayers, online));
            yield return new WaitForSeconds(0.2f);

            StartCoroutine(AnimateAccolades());
            yield return new WaitForSeconds(0.2f);

            _banner.DORotate(Vector3.zero, 0.8f).SetEase(Ease.OutBack);

            if (_positionIdx == 0)
            {
                //winner stars
                _winnerStars.DOFade(1f, 0.2f);
                _winnerStars.transform.localScale = Vector3.zero;
                _winnerStars.transform.DOScale(1f, 0.8f).SetEase(Ease.OutBack);

                //deco move left
                var decoLeftRot = _winnerDecoLeft.transform.eulerAngles;
                _winnerDecoLeft.transform.Rotate(Vector3.forward, -50f);
                _winnerDecoLeft.DOFade(1f, 0.2f);
                _winnerDecoLeft.transform.DORotate(decoLeftRot, 1f).SetEase(Ease.OutBack);

                //deco move right
                var decoRightRot = _winnerDecoRight.transform.eulerAngles;
                _winnerDecoRight.transform.Rotate(Vector3.forward, 50f);
                _winnerDecoRight.DOFade(1f, 0.2f);
                _winnerDecoRight.transform.DORotate(decoRightRot, 1f).SetEase(Ease.OutBack);

                UIUtils.PlayParticle(_winnerIdleParticle, _playerIcon.rectTransform);
            }

            yield return new WaitForSeconds(0.6f);

            // The scores are computed here and not read from the labels, so the total is correct
            // even while the parallel counters are still running.
            int posScore = Scoring.GetGamePositionScore(_positionIdx, numPlayers, online);
            yield return UIUtils.DOTweenCount(_positionScoreLabel, posScore, 2000);
            UIUtils.DOTweenPunch(_positionScoreLabel.transform, 0.4f, 1.2f);
            yield return new WaitForSeconds(0.2f);


            // Uses the same Scoring call as AnimateRoundScore, so the round score shown on the
            // label and the one inside the total agree.
            int roundScore = Scoring.GetRoundScoreTotal(_player.Score, numPlayers, online);
            int totalScore = roundScore + posScore + _player.AccoladeScore;

            if(_isLocal){
                leaderboard.PublishNewScore(totalScore);
            }

            // Counts up from 0 to the total: with a round score of 12, a position score of 5 and
            // an accolade score of 3, the label ends at 20.
            yield return UIUtils.DOTweenCount(_totalScoreLabel, 0, totalScore, 3000);
            UIUtils.DOTweenPunch(_totalScoreLabel.transform, 0.4f, 1.2f);
            yield return new WaitForSeconds(0.8f);
        }

        /// <summary>
        /// Lights the round pins one by one, 0.1 s apart, with a heart burst on each. A score of 3
        /// sets PinCount to 1, 2, 3 and bursts at pins 0, 1, 2, since GetPin is zero-based. A score
        /// of 0 goes straight to the label count.
        /// </summary>
        private IEnumerator AnimateRoundScore(int numPlayers, bool online)
        {
            for (int i = 1; i <= _player.Score; i++)
            {
                _roundCounterHud.PinCount = i;
                yield return new WaitForSeconds(0.1f);

                var pin = _roundCounterHud.GetPin(i - 1);
                UIUtils.PlayParticle(_heartIdleParticle, pin.parent, pin.localPosition, false);
            }

            int roundScore = Scoring.GetRoundScoreTotal(_player.Score, numPlayers, online);
            StartCoroutine(UIUtils.DOTweenCount(_roundScoreLabel, roundScore, 1000));
            UIUtils.DOTweenPunch(_roundScoreLabel.transform, 0.4f, 1.2f);
        }

        /// <summary>
        /// The accolade label starts counting only after the icon animation has finished, so the
        /// number lands after the medals.
        /// </summary>
        private IEnumerator AnimateAccolades()
        {
            yield return _accoladesDisplay.AnimateAccolades();
            StartCoroutine(UIUtils.DOTweenCount(_accoladesScoreLabel, _player.AccoladeScore, 600));
            UIUtils.DOTweenPunch(_accoladesScoreLabel.transform, 0.4f, 1.2f);
        }
    }
}
