/*
 * Fills the invite list with pooled friend cells once the friends service has loaded. SetRoot must
 * be called before SetFriendsService, which starts the root's loading state and asks the service
 * for friends with Refresh as the callback. Refresh then fills the cells one after another and
 * stops loading after the last one.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Game.Localisation;
using Zenject;
using Shared.Scripts;
using Shared.Scripts.Services;
using Shared.Scripts.UI;
using Game.Scenes;

public class InvitableFriendsList : MonoBehaviour {
    [SerializeField]
    private Transform _listContainer;

    [Inject]
    private DiContainer _diContainer;
    private IFriendsService _friendsService;
    private LLInviteFriendsRoot _root;

    public void SetRoot(LLInviteFriendsRoot root) {
        _root = root;
    }
    
    public void SetFriendsService(IFriendsService friendsService) {
        _friendsService = friendsService;
        _root.StartLoading();
        _friendsService.GetFriends(Refresh);
    }

    public void Refresh() {
        // With no friends the coroutine never runs, so loading is stopped here.
        if (_friendsService.Friends.Count == 0) {
            _root.StopLoading();
            return;
        }
        StartCoroutine(RefreshRoutine());
    }

    IEnumerator RefreshRoutine() {
        var friends = _friendsService.Friends;
        var i = 0;
        foreach (var friend in friends) {
            // Cell i comes from the container's pool. Waiting on its Init means the next cell
            // starts only after this one's avatar has loaded.
            var cell = _listContainer.GetPooledListEntry<InvitableFriendCell>(i, _diContainer);

            yield return cell.Init(friend);
            cell.AddToggleCallback(_root.OnUserCellSelection);
            i++;
        }
        _root.StopLoading();
    }
}
