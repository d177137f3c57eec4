/*
 * Runs a local-game setup dialog. RunDialog resets the seats to one human and one AI, plays the
 * opening tweens, and returns a DialogAsyncTask. Complete fills that task with a GameConfig built
 * from the seats, the token target and the hide-stars toggle, while GoBack and HideMenu cancel it.
 * Seats live in _players and map by index onto a pool of four ConfigPlayerEntry rows built in Go,
 * so the pool must exist before RunDialog. Player-type changes come in as ChangePlayerTypeMessage
 * through HandleMessage.
 */
using System.Collections;
using Assets.Shared.Scripts.UI;
using DG.Tweening;
using Game.CoreLogic;
using Game.Localisation;
using Game.UI.Game_Config;
using Game.UI.Dialogs;
using LoveLetter.Scripts;
using LoveLetter.Scripts.Audio;
using Shared.Scripts;
using Shared.Scripts.Services;
using Shared.Scripts.UI;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Game.Scenes
{
    public class LLGameConfigRoot : SceneRoot, IGameMessageHandler
    {
        [SerializeField, Required]
        private RectTransform _titlePanel;

        [SerializeField, Required]
        private CanvasGroup _background;

        [SerializeField, Required]
        private ConfigPlayerEntry _playerEntry;

        [SerializeField, Required]
        private Button _addPlayerButton;

        [SerializeField, Required]
        private Button _removePlayerButton;

        [SerializeField, Required]
        private LLScrollPanel _scrollPanel;

        [Space(5), SerializeField, Required]
        private Button _addTokensToWinButton;

        [SerializeField, Required]
        private Button _subtractTokensToWinButton;

        [SerializeField, Required]
        private Button _resetTokensToWinButton;

        [SerializeField, Required]
        private TextMeshProUGUI _tokensToWinLabel;

        [SerializeField, Required]
        private Toggle _hideStarsToggle;


        [Space(5), SerializeField, Required]
        private Button _viewGameSettingsButton;

        [SerializeField, Required]
        private Button _closeGameSettingsButton;

        [SerializeField, Required]
        private GameConfigScrollSnap _configScrollSnap;

        /// <summary>
        /// Authored scales captured in Start, so the settings toggle buttons can grow back to their
        /// own size after being shrunk to zero.
        /// </summary>
        private Vector3 _viewSettingsButtonScale;
        private Vector3 _hideSettingsButtonScale;

        [Inject]
        private BackButtonManager _backButtonManager;

        [Inject]
        private LLLocalisationService _localisation;

        [Inject]
        private DiContainer _diContainer;

        [Inject]
        private LLSFXService _sfx;

        [Inject]
        private UserService _userService;

        /// <summary>
        /// Kept between GameConfig.MinTokensToWin and MaxTokensToWin by the add and subtract
        /// handlers.
        /// </summary>
        private int _tokensToWin;

        /// <summary>
        /// Task handed out by the latest RunDialog; Complete resolves it, and the HideMenu fade
        /// cancels it.
        /// </summary>
        private DialogAsyncTask<GameConfig> _result;
        private GameConfig _config;

        /// <summary>
        /// The length of 4 sets both the pool size built in Go and the seat cap; entry i displays
        /// _players[i].
        /// </summary>
        private ConfigPlayerEntry[] _playerEntries = new ConfigPlayerEntry[4];
        private readonly System.Collections.Generic.List<GamePlayerConfig> _players = new System.Collections.Generic.List<GamePlayerConfig>(4);

        private Vector2 _titleHiddenPos;
        /// <summary>
        /// Set once the user edits the token target by hand, which stops adding and removing seats
        /// from resetting it to the default.
        /// </summary>
        private bool _customTokensUsed;
        /// <summary>
        /// Ends the wait loop in RunDialogRoutine and stops Complete and GoBack from running a
        /// second time for one dialog.
        /// </summary>
        private bool _complete;

        protected IEnumerator Start()
        {
            _background.alpha = 0;
            // Hidden spot is the title raised by its own height, e.g. y 0 with height 120 gives y
            // 120; ShowMenu and HideMenu slide the title between this and 0.
            _titleHiddenPos = new Vector2(_titlePanel.anchoredPosition.x, _titlePanel.anchoredPosition.y + _titlePanel.rect.height);
            _viewSettingsButtonScale = this._viewGameSettingsButton.transform.localScale;
            _hideSettingsButtonScale = this._closeGameSettingsButton.transform.localScale;

            _closeGameSettingsButton.transform.localScale = Vector3.zero;
            _closeGameSettingsButton.gameObject.SetActive(false);

            // Deactivation waits one frame, so the object stays active through the frame after
            // Start.
            yield return null;

            gameObject.SetActive(false);
        }

        protected override void Go()
        {
            // The template row is hidden, and a pool of _playerEntries.Length rows is built under
            // its parent, each starting disabled.
            _playerEntry.gameObject.SetActive(false);
            var parent = _playerEntry.transform.parent;
            _playerEntries = UIUtils.InitPooledList<ConfigPlayerEntry>(parent, _playerEntries.Length, _diContainer, (entry, idx) =>
            {
                entry.Disable();
            });
        }

        private void LoadConfig()
        {
            // Every dialog starts from two seats: the first AddPlayer() picks Human because the
            // list is empty, and the second is explicitly AI.
            _players.Clear();
            foreach (var entry in _playerEntries)
            {
                entry.Disable();
            }

            AddPlayer();
            AddPlayer(GameConfig.ePlayerType.AI);

            // AddPlayer only ever turns the remove button on, so with two seats both buttons are
            // set here: add on, remove off.
            _addPlayerButton.interactable = _players.Count < 4;
            _removePlayerButton.interactable = _players.Count > 2;
        }

        public void AddPlayer(GameConfig.ePlayerType type)
        {
            // A fifth seat is ignored, since the pool has only four rows and index 4 would be out
            // of range.
            if (_players.Count >= 4)
            {
                return;
            }

            var newPlayer = new GamePlayerConfig(type, string.Empty, GameConfig.AIDifficulty.Medium);
            _players.Add(newPlayer);
            // The new seat is appended before naming, because GetPlayerName reads
            // _players[playerIndex].type for every index but 0.
            var playerIndex = _players.Count - 1;
            var entry = _playerEntries[playerIndex];
            newPlayer.playerName = GetPlayerName(playerIndex);
            entry.Enable(playerIndex, _players[playerIndex]);

            if (_players.Count == 4)
            {
                _addPlayerButton.interactable = false;
            }

            if (_players.Count > 2)
            {
                _removePlayerButton.interactable = true;
            }

            // While the target is still the default, it follows the seat count.
            if (!_customTokensUsed)
            {
                ResetTokensToWin();
            }

            _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.AddPlayer);
        }

        public void AddPlayer()
        {
            // Only an empty list gets a Human; every later seat defaults to AI.
            var type = (_players.Count < 1) ? GameConfig.ePlayerType.Human : GameConfig.ePlayerType.AI;
            AddPlayer(type);
        }

        public void RemovePlayer()
        {
            // Never goes below two seats; the last seat is dropped and its row disabled.
            if (_players.Count <= 2) { return; }
            _playerEntries[_players.Count - 1].Disable();
            _players.RemoveAt(_players.Count - 1);

            if (_players.Count < 4)
            {
                _addPlayerButton.interactable = true;
            }

            if (_players.Count == 2)
            {
                _removePlayerButton.interactable = false;
            }

            if (!_customTokensUsed)
            {
                ResetTokensToWin();
            }

            _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.RemovePlayer);
        }

        private void ChangePlayerType(int playerIndex, GameConfig.ePlayerType type)
        {
            _players[playerIndex].type = type;
            // The name is regenerated because GetPlayerName depends on the seat's type, apart from
            // seat 0.
            _players[playerIndex].playerName = GetPlayerName(playerIndex);
            _playerEntries[playerIndex].UpdateFromConfig();
        }

        private string GetPlayerName(int playerIndex)
        {
            // Seat 0 is always named as a human, whatever its type.
            return _userService.GetUserName(_localisation, (playerIndex == 0) ? GameConfig.ePlayerType.Human : _players[playerIndex].type, playerIndex);
        }

        public void AddTokensToWin()
        {
            _customTokensUsed = true;
            // Clamped at MaxTokensToWin, e.g. at the maximum a press leaves the value unchanged,
            // while the custom flag is still set.
            _tokensToWin = Mathf.Min(GameConfig.MaxTokensToWin, _tokensToWin + 1);

            _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.MenuClick);
            UpdateTokensDisplay();
        }

        public void SubtractTokensToWin()
        {
            _customTokensUsed = true;
            _tokensToWin = Mathf.Max(GameConfig.MinTokensToWin, _tokensToWin - 1);

            _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.MenuClick);
            UpdateTokensDisplay();
        }

        public void ResetTokensToWin()
        {
            _customTokensUsed = false;
            // The seat count is raised to at least 2 for the default lookup.
            _tokensToWin = GameConfig.GetDefaultTokensToWin(Mathf.Max(_players.Count, 2), GameConfig.eGameType.Local);

            UpdateTokensDisplay();
            _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.MenuClick);
        }

        private void UpdateTokensDisplay()
        {
            _tokensToWinLabel.text = _tokensToWin.ToString();
            _addTokensToWinButton.interactable = _tokensToWin < GameConfig.MaxTokensToWin;
            _subtractTokensToWinButton.interactable = _tokensToWin > GameConfig.MinTokensToWin;
            // Reset is enabled only when the shown value differs from the default for the current
            // seat count.
            _resetTokensToWinButton.interactable = _tokensToWin != GameConfig.GetDefaultTokensToWin(Mathf.Max(_players.Count, 2), GameConfig.eGameType.Local);
        }

        /// <summary>
        /// LoadConfig must run before ShowMenu so the entries are filled when they animate.
        /// StartCoroutine runs the routine up to its first yield, so _result is set before the task
        /// is returned.
        /// </summary>
        public DialogAsyncTask<GameConfig> RunDialog()
        {
            LoadConfig();

            var result = new DialogAsyncTask<GameConfig>();
            ShowMenu();
            StartCoroutine(RunDialogRoutine(result));
            return result;
        }

        private IEnumerator RunDialogRoutine(DialogAsyncTask<GameConfig> result)
        {
            this._result = result;
            _complete = false;
            // The coroutine only stays alive until Complete or the hide fade sets _complete.
            while (!_complete) { yield return null; }
        }

        private void ShowMenu()
        {
            // Registers GoBack so the back action closes the dialog; Complete, GoBack and HideMenu
            // each unregister it.
            _backButtonManager.Push(GoBack);
            gameObject.SetActive(true);

            var scaler = GetComponent<DialogScaler>();
            if (scaler != null)
            {
                scaler.DoLayout();
            }

            _background.DOFade(1, 0.5f);
            _scrollPanel.Show(0.45f);
            // The title is snapped to its hidden spot before sliding down to y 0, so it always
            // enters from above.
            _titlePanel.anchoredPosition = new Vector2(_titlePanel.anchoredPosition.x, _titleHiddenPos.y);
            _titlePanel.DOAnchorPosY(0, 0.3f).SetEase(Ease.OutSine);

            // All pooled rows get the punch tween, including disabled ones.
            var transforms = new Transform[_playerEntries.Length];
            for (var i = 0; i < _playerEntries.Length; i++)
            {
                transforms[i] = _playerEntries[i].transform;
            }

            transforms.TweenPunch();
            _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.MenuOpen);
        }

        public void Complete()
        {
            // Complete resolves the task but does not hide the panel; hiding is left to HideMenu.
            if (_complete) { return; }
            _complete = true;
            _backButtonManager.Pop(GoBack);

            // ToArray copies the seat order as it is at confirmation.
            _config = new GameConfig(_players.ToArray(), GameConfig.eGameType.Local, false)
            {
                TokensToWin = _tokensToWin,
                HideCardStars = _hideStarsToggle.isOn
            };
            _result.Complete(_config);


            _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.MenuClick);
        }

        public void HideMenu()
        {
            // HideMenu can follow GoBack, which has already popped the action, so it pops only if
            // the action is still registered.
            if (_backButtonManager.ContainsAction(GoBack))
            {
                _backButtonManager.Pop(GoBack, false);
            }

            _titlePanel.DOAnchorPosY(_titleHiddenPos.y, 0.3f);
            _scrollPanel.Hide(0.3f);
            // The task is cancelled, and the object deactivated, only after the 0.3 s fade ends.
            _background.DOFade(0, 0.3f).OnComplete(() =>
            {
                _result.Cancel();
                _complete = true;
                gameObject.SetActive(false);
            });

            _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.MenuClose);
        }

        /// <summary>
        /// GoBack clears the hide-stars toggle and returns to the player page, reports RequestBack
        /// on the task, and then lets HideMenu cancel it.
        /// </summary>
        public void GoBack()
        {
            if (_complete) { return; }
            _backButtonManager.Pop(GoBack);
            _hideStarsToggle.isOn = false;
            HideGameSettings();
            _result.RequestBack();
            HideMenu();
        }

        public bool HandleMessage(IGameMessage msg)
        {
            // Returns false for any message other than ChangePlayerTypeMessage.
            if (msg is ChangePlayerTypeMessage typeMessage)
            {
                ChangePlayerType(typeMessage.playerIndex, typeMessage.type);
                return true;
            }

            return false;
        }

        public void ViewGameSettings()
        {
            _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.MenuOpen);
            _configScrollSnap.ViewGameSettings();

            // Swaps the buttons in sequence: the view button shrinks to zero and is deactivated,
            // then the close button is activated and grows to its stored scale.
            _viewGameSettingsButton.transform.DOScale(0, 0.2f).OnComplete(() =>
            {
                _viewGameSettingsButton.gameObject.SetActive(false);

                _closeGameSettingsButton.gameObject.SetActive(true);
                _closeGameSettingsButton.transform.DOScale(_hideSettingsButtonScale, 0.2f);
            });
        }

        public void HideGameSettings()
        {
            _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.MenuOpen);
            _configScrollSnap.CloseGameSettings();

            // Mirrors ViewGameSettings. It is also called from GoBack when settings were never
            // opened, and then it still ends with the view button shown at its stored scale.
            _closeGameSettingsButton.transform.DOScale(0, 0.2f).OnComplete(() =>
            {
                _viewGameSettingsButton.gameObject.SetActive(true);

                _closeGameSettingsButton.gameObject.SetActive(false);
                _viewGameSettingsButton.transform.DOScale(_viewSettingsButtonScale, 0.2f);
            });
        }
    }
}
