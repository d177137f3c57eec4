/*
 * Runs a full-screen panel for choosing friends to invite to a room. Show stores the room key,
 * clears earlier picks, fades the panel in, hooks an error callback into the friends service and
 * hands itself and that service to the friends list. Cell selections then toggle entries in the
 * pick list, and the invite button closes the panel and sends those picks with the room key. Hide
 * undoes Show's registrations and fades out before deactivating the object. A loading flag drives
 * a spinner coroutine that turns the spinner each frame until the flag clears.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Game.UI;
using Game.UI.Dialogs;
using Game.UI.Gameplay;
using LoveLetter.Scripts;
using LoveLetter.Scripts.Audio;
using Shared.Scripts;
using Shared.Scripts.Services;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;

namespace Game.Scenes
{
    public class LLInviteFriendsRoot : SceneRoot
    {
        [Inject] protected BackButtonManager _backButtonManager;
        [Inject] private LLSFXService _sfx;
        [Inject] private IFriendsService _friendsService;

        [SerializeField, Required] private CanvasGroup _background;
        [SerializeField, Required] private HelpBar _errorDisplay;
        [SerializeField, Required] private RectTransform _errorDisplayTransform;
        [SerializeField, Required] private LLScrollPanel _scrollPanel;
        [SerializeField, Required] private InvitableFriendsList _friendboardUI;
        [SerializeField, Required] private Image _loadingSpinner;
        [SerializeField, Required] private Button _inviteBtn;

        public string RoomKey { get; private set; }

        /// <summary>
        /// Kept in a field because Hide must remove the same delegate instance that Show added to
        /// the service's log list.
        /// </summary>
        private Action<string> LogScroll;

        /// <summary>
        /// Toggled by cell selection, so each entry appears at most once. Each Show starts it empty,
        /// as the cells' toggles are cleared.
        /// </summary>
        private readonly List<FriendEntry> _friendsToInvite = new List<FriendEntry>();

        #region Loading

        /// <summary>
        /// Read by Spin on each pass; clearing it lets the coroutine end and hide the spinner.
        /// </summary>
        private bool bLoading = false;

        public bool IsLoading() => bLoading;

        public void StartLoading()
        {
            bLoading = true;
            _loadingSpinner.gameObject.SetActive(true);
            StartCoroutine(Spin());
        }

        /// <summary>
        /// Only clears the flag; Spin switches the spinner off on its next pass, not this method.
        /// </summary>
        public void StopLoading() { bLoading = false; }
        #endregion

        //Mono Behaviour
        public void Awake()
        {
            // Starts hidden and transparent, so Show's fade always begins from zero.
            _background.alpha = 0;
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Reopening with a new room key drops earlier selections, and the invite button stays
        /// disabled until the next selection changes it.
        /// </summary>
        public void Show(string roomKey)
        {
            RoomKey = roomKey;
            _friendsToInvite.Clear();
            _inviteBtn.interactable = false;
            _backButtonManager.Push(Hide);
            // A fade-out still running from Hide would deactivate the reopened panel.
            _background.DOKill();
            _background.alpha = 0;
            gameObject.SetActive(true);
            _background.DOFade(1.0f, 0.4f);

            // Errors logged by the friends service appear in the help bar, which is also given
            // Hide.
            LogScroll = (log) =>
            {
                _errorDisplay.Show(log, _errorDisplayTransform, Hide);
            };
            _friendsService.LogFunctions.Add(LogScroll);

            _scrollPanel.Show(0.45f);

            _friendboardUI.SetRoot(this);
            _friendboardUI.SetFriendsService(_friendsService);

            _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.MenuOpen);
        }

        public IEnumerator Spin()
        {
            while (bLoading)
            {
                // A zero-length tween sets the angle at once: one degree clockwise each frame, so
                // the turning speed follows the frame rate.
                _loadingSpinner.transform.DORotate(new Vector3(0, 0, _loadingSpinner.transform.rotation.eulerAngles.z - 1), 0);
                yield return new WaitForEndOfFrame();
            }

            _loadingSpinner.gameObject.SetActive(false);
        }

        public virtual void Hide()
        {
            _backButtonManager.Pop(Hide);
            _friendsService.LogFunctions.Remove(LogScroll);
            _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.MenuSelect);
            _scrollPanel.Hide(0.3f);

            if (bLoading)
            {
                StopLoading();
            }

            // The object is deactivated only after the 0.3-second fade; Show kills this tween if
            // the panel reopens first.
            _background.DOFade(0, 0.3f).OnComplete(() =>
            {
                gameObject.SetActive(false);
            });

            _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.MenuClose);
        }

        public virtual void OnInvitePressed()
        {
            // Hide does not clear the pick list, so the entries are still there for SendInvites
            // after the panel closes.
            Hide();
            _friendsService.SendInvites(_friendsToInvite, RoomKey);
        }

        #region Callbacks

        public void OnUserCellSelection(FriendEntry selected)
        {
            // A second selection of the same entry removes it, so the list works as a set; for
            // example, picking A, B, then A again leaves only B and the button enabled.
            if (_friendsToInvite.Any(f => f == selected))
                _friendsToInvite.Remove(selected);
            else
                _friendsToInvite.Add(selected);

            _inviteBtn.interactable = _friendsToInvite.Count > 0;
        }
        #endregion
    }

    /// <summary>
    /// Empty message types; LLLeaderboardRoot.HandleMessage maps them to its own StartLoading and
    /// StopLoading.
    /// </summary>
    public class StartLoading : IGameMessage { }

    public class StopLoading : IGameMessage { }
}
