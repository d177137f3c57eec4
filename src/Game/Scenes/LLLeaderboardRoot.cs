/*
 * Shows a paged leaderboard that loads more entries as the list is scrolled to either end. Show
 * fades and scales the panel in and asks for the first page, marking the load as Init. Update then
 * watches the scroll position and, at the bottom or top with no load under way, asks the
 * leaderboard service for the next or previous section, which the list appends or prepends. Loads
 * are bracketed by StartLoading and StopLoading, called directly or through loading messages, and
 * the loading direction decides whether StopLoading moves the view to the focused rank. Scrolling
 * also holds a high frame-rate request until the position settles.
 */
using System;
using System.Collections;
using System.Linq;
using DG.Tweening;
using Game.UI;
using Game.UI.Gameplay;
using LoveLetter.Scripts;
using LoveLetter.Scripts.Audio;
using Shared.Scripts;
using Shared.Scripts.Services;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using Zenject;

namespace Game.Scenes
{
    public class LLLeaderboardRoot : SceneRoot, IGameMessageHandler
    {
        [Inject] protected BackButtonManager _backButtonManager;
        [Inject] private LLSFXService _sfx;
        [Inject] private LeaderboardService _leaderboardService;
        [Inject] private UserService _userService;
        [Inject] private FrameRateService _fpsService;

        [SerializeField, Required] private CanvasGroup _background;
        [SerializeField, Required] private HelpBar _errorDisplay;
        [SerializeField, Required] private RectTransform _errorDisplayTransform;
        [SerializeField, Required] private RectTransform _panelRectTransform;
        [SerializeField, Required] private CanvasGroup _panelCanvasGroup;
        [SerializeField, Required] private LeaderboardList _leaderboardUI;
        [SerializeField, Required] private Image _loadingSpinner;
        [SerializeField, Required] private Button _goToMeButton;
        [SerializeField, Required] private Button _goToTopButton;
        [SerializeField, Required] private ScrollRect _scrollRect;
        [SerializeField] private TextMeshProUGUI _leaderboardTotalSizeLabel;

        private Action<string> LogScroll;

        #region Loading
        /// <summary>
        /// What the current load is for: Init is the first page from the top, Up a prepended
        /// earlier section, Down an appended later one, MyPos a jump to the user's entry, and None
        /// means idle. Update starts edge loads only in None.
        /// </summary>
        private enum LoadingDirection
        {
            Init,
            None,
            Up,
            Down,
            MyPos,
        }

        private LoadingDirection _loadingDirection;

        private bool bLoading = false;

        public bool IsLoading() => bLoading;

        public void StartLoading()
        {
            // Starting twice only logs a warning and carries on.
            if (bLoading)
            {
                logger.Warn("Already loading");
            }
            bLoading = true;
            StartCoroutine(Spin());
            _goToMeButton.interactable = false;
            _goToTopButton.interactable = false;

            // On a first load the total label is hidden until StopLoading writes the new size and
            // fades it back in.
            if (_loadingDirection == LoadingDirection.Init)
            {
                _leaderboardTotalSizeLabel.alpha = 0;
            }
        }

        public void StopLoading()
        {
            if (!bLoading)
            {
                logger.Warn("Already not loading");
            }
            bLoading = false;
            _goToMeButton.interactable = true;
            _goToTopButton.interactable = true;

            // After a load that moves the view (Up, MyPos or Init) the direction stays set until
            // AutoScrollPosition has placed the list, which keeps Update from starting another
            // edge load in between; a Down load goes straight back to None.
            if(_loadingDirection == LoadingDirection.Up || _loadingDirection == LoadingDirection.MyPos || _loadingDirection == LoadingDirection.Init)
            {
                StartCoroutine(AutoScrollPosition());
            }
            else
            {
                _loadingDirection = LoadingDirection.None;
            }

            _leaderboardTotalSizeLabel.text = _leaderboardService.GetLeaderboardSize().ToString();
            _leaderboardTotalSizeLabel.DOFade(1, 0.2f);
        }

        #endregion

        private IEnumerator AutoScrollPosition()
        {
            // Waits one frame before placing the view, then clears the direction so edge loading
            // can resume.
            yield return new WaitForFrames(1);
            _scrollRect.verticalNormalizedPosition = CalculateNormalisedScrollPositionForDesiredEntry();
            _loadingDirection = LoadingDirection.None;
        }

        //Mono Behaviour
        public void Awake()
        {
            _background.alpha = 0;
            gameObject.SetActive(false);
            _scrollRect.onValueChanged.AddListener(OnScroll);
        }

        bool _isScrolling;
        float _scrollPos, _lastScrollPos;

        void Update()
        {
            if (_isScrolling)
            {
                // A frame with no change since the last one ends the scroll and drops the high
                // frame-rate request pushed by OnScroll.
                if (Mathf.Approximately(_lastScrollPos, _scrollPos))
                {
                    _isScrolling = false;
                    _fpsService.PopObject(this);
                }
                _lastScrollPos = _scrollPos;
            }

            if (bLoading)
                return;

            // A normalised position of 0 is the bottom of the list. More pages are fetched only
            // while the last rank held is above the total.
            if (_scrollPos <= 0 && _loadingDirection == LoadingDirection.None)
            {
                int? total = _leaderboardService.GetLeaderboardSize();
                // An empty list counts as ending at rank 0. With a known total of 50, a list
                // ending at rank 30 loads more and one ending at rank 50 does not.
                if (total != null && (_leaderboardService.Leaderboard.LastOrDefault()?.Rank ?? 0) < total)
                {
                    _loadingDirection = LoadingDirection.Down;
                    _isScrolling = false;
                    // Zeroing the velocity stops inertia carrying the list further while the page
                    // loads.
                    _scrollRect.velocity = Vector2.zero;
                    StartLoading();
                    _leaderboardService.GetNextLeaderboardSection(_leaderboardUI.Extend);
                }
            }

            // The top edge loads only when rank 1 is not held yet and the held count is below the
            // known total.
            if (_scrollPos >= 1 && _leaderboardService.Leaderboard[0].Rank > 1 && _loadingDirection == LoadingDirection.None)
            {
                int? total = _leaderboardService.GetLeaderboardSize();
                if (total != null && _leaderboardService.Leaderboard.Count < total)
                {
                    _loadingDirection = LoadingDirection.Up;
                    // Moved just under 1 so this check cannot fire again from the stale value
                    // before the next scroll event.
                    _scrollPos = 0.999999f;
                    _isScrolling = false;
                    _scrollRect.velocity = Vector2.zero;
                    StartLoading();
                    _leaderboardService.GetPrevLeaderboardSection(_leaderboardUI.Prepend);
                }
            }

        }

        private void OnScroll(Vector2 pos)
        {
            if (!_isScrolling)
            {
                // The first scroll event of a gesture asks for a high frame rate; Update releases
                // it once the position stops changing.
                _fpsService.PushObject(this, FrameRatePriority.High);
                _isScrolling = true;
            }
            _scrollPos = pos.y;
        }

        public void Show()
        {
            _backButtonManager.Push(Hide);
            // Tweens still running from a Hide would deactivate or shrink the panel shown now.
            _background.DOKill();
            _panelRectTransform.DOKill();
            _background.alpha = 0;
            gameObject.SetActive(true);
            _background.DOFade(1.0f, 0.4f);

            LogScroll = (log) => 
            {
                _errorDisplay.Show(log, _errorDisplayTransform, Hide);
            };
            _leaderboardService.LogFunctions.Add(LogScroll);

            _panelCanvasGroup.DOFade(1, 0.27f);
            _panelRectTransform.localScale = Vector3.zero;
            // OnGoToTopPressed runs both now and when the scale-in ends. The second call animates
            // to the top if rank 1 has arrived, and does nothing while the first load is still
            // running.
            _panelRectTransform.DOScale(1, 0.27f).OnComplete(OnGoToTopPressed);

            // The jump-to-me button is shown only to a logged-in user.
            if (_userService.IsLoggedIn())
            {
                _goToMeButton.gameObject.SetActive(true);
            }
            else
            {
                _goToMeButton.gameObject.SetActive(false);
            }

            OnGoToTopPressed();
            _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.MenuOpen);
        }

        public IEnumerator Spin()
        {
            _loadingSpinner.gameObject.SetActive(true);
            while (bLoading)
            {
                _loadingSpinner.transform.DORotate(new Vector3(0, 0, _loadingSpinner.transform.rotation.eulerAngles.z - 1), 0);
                yield return new WaitForEndOfFrame();
            }

            _loadingSpinner.gameObject.SetActive(false);
        }

        public virtual void Hide()
        {
            _backButtonManager.Pop(Hide);
            _leaderboardService.LogFunctions.Remove(LogScroll);
            _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.MenuSelect);
            // Stops a scale-in still running from Show, whose end would start loading the top
            // after the panel has closed.
            _panelRectTransform.DOKill();
            _panelRectTransform.DOScale(0.5f, 0.3f);
            _panelCanvasGroup.DOFade(0, 0.15f);

            // Stopping here re-enables the buttons and, after an Init, Up or MyPos load, still
            // starts the auto-scroll while the object is fading out.
            if (bLoading)
            {
                StopLoading();
            }

            _background.DOFade(0, 0.3f).OnComplete(() => 
            {
                // Update stops with the panel, so a scroll still running releases its high
                // frame-rate request here.
                if (_isScrolling)
                {
                    _isScrolling = false;
                    _fpsService.PopObject(this);
                }
                gameObject.SetActive(false);
            });

            _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.MenuClose);
        }

        #region Callbacks
        public void OnGoToMePressed()
        {
            // If the user's entry is already held, its rank becomes the focus and the view
            // animates there. Otherwise MyPos makes the next StopLoading place the view at the
            // focused rank a frame later.
            if (_leaderboardService.Leaderboard.Any(p => p.Id == _userService.UserUID))
            {
                _leaderboardService.FocussedRank = _leaderboardService.Leaderboard.First(p => p.Id == _userService.UserUID).Rank;
                _scrollRect.DOVerticalNormalizedPos(CalculateNormalisedScrollPositionForDesiredEntry(), 0.4f).SetEase(Ease.OutQuad);
            }
            else
            {
                _loadingDirection = LoadingDirection.MyPos;
                _leaderboardUI.GoToMe();
            }
        }

        /// <summary>
        /// Animates to the top only when rank 1 is already loaded. Otherwise the leaderboard is
        /// reloaded from the start, unless a load is already running, as when Show calls this
        /// again at the end of its scale-in before the first page has come.
        /// </summary>
        public void OnGoToTopPressed()
        {
            if (_leaderboardService.Leaderboard != null && !_leaderboardUI.IsEmpty() && _leaderboardService.Leaderboard[0].Rank == 1)
            {
                _scrollRect.DOVerticalNormalizedPos(1, 0.4f).SetEase(Ease.OutQuad);
            }
            else if (!bLoading)
            {
                _loadingDirection = LoadingDirection.Init;
                _leaderboardUI.SetLeaderboard(_leaderboardService);
            }
        }

        private float CalculateNormalisedScrollPositionForDesiredEntry()
        {
            // With nothing loaded, 1 is returned, the top of the list.
            if (_leaderboardService.Leaderboard == null || _leaderboardService.Leaderboard.Count == 0)
            {
                return 1;
            }
            var leaderboardCount = _leaderboardService.Leaderboard.Count;
            // Worked example: 20 held entries from rank 41, page size 10, focused rank 50. The
            // offset 9 stays within 3..16, and 1 - (9 - 3) / ((40 - 10) / 2) = 1 - 6/15 = 0.6.
            float scrollOffset = _leaderboardService.FocussedRank - _leaderboardService.Leaderboard[0].Rank;
            // With fewer than seven entries the bounds cross, and Clamp returns the upper one,
            // count - 4.
            scrollOffset = Clamp(scrollOffset, 3, leaderboardCount - 4);
            var normalisedScrollPosition = 1 - (scrollOffset - 3) / ((leaderboardCount * 2f - _leaderboardService.PageSize) / 2f);
            // Capped just below 1 so that placing the view here does not meet Update's top-edge
            // check.
            normalisedScrollPosition = Clamp(normalisedScrollPosition, 0f, 0.999999f);
            return normalisedScrollPosition;
        }

        private float Clamp(float value, float min, float max)
        {
            // When min exceeds max the result is max, as Math.Min is applied last.
            return Math.Min(Math.Max(min, value), max);
        }
        #endregion


        /// <summary>
        /// Returns true only for the two loading messages, which it forwards to StartLoading and
        /// StopLoading; any other message returns false.
        /// </summary>
        public bool HandleMessage(IGameMessage msg)
        {
            if (msg is StartLoading start)
            {
                StartLoading();
                return true;
            }

            if (msg is StopLoading stop)
            {
                StopLoading();
                return true;
            }

            return false;
        }
    }
}
