/*
 * Fills a scrolling leaderboard from pooled LeaderboardCell rows. GoToTop and GoToMe send
 * StartLoading up the hierarchy and ask the service for a ranking. Refresh, their callback, fills
 * one row per entry, starts each row's avatar download, deactivates leftover pooled rows and sends
 * StopLoading. Extend and Prepend fill rows only for entries already appended to the service's
 * list. SetLeaderboard must come before GoToTop, GoToMe, Refresh, Extend or Prepend.
 */
using Game.Localisation;
using UnityEngine;
using Zenject;
using System.Collections.Generic;
using Shared.Scripts;
using Shared.Scripts.UI;
using Game.Scenes;

public class LeaderboardList : MonoBehaviour {
    [SerializeField]
    private Transform _listContainer;

    [Inject]
    private DiContainer _diContainer;
    private LeaderboardService _leaderboardService;

    /// <summary>
    /// The highest row count any fill has reached. The rows from a fill's end up to this count are
    /// the ones it deactivates.
    /// </summary>
    private int _poolSize;

    /// <summary>
    /// Set when a refresh came while the list was inactive; OnEnable then runs it.
    /// </summary>
    private bool _refreshWhenShown;

    private void OnEnable() {
        if (_refreshWhenShown) {
            Refresh();
        }
    }

    public void SetLeaderboard(LeaderboardService leaderboardService) {
        _leaderboardService = leaderboardService;
        GoToTop();
    }

    public void GoToTop() {
        GameMessage.SendMsgUp(gameObject, new StartLoading());
        _leaderboardService.RefreshLeaderboard(Refresh);
    }

    public void GoToMe() {
        GameMessage.SendMsgUp(gameObject, new StartLoading());
        _leaderboardService.RefreshUserCentredLeaderboard(Refresh);
    }

    public void Refresh() {
        if (_leaderboardService.Leaderboard == null) {
            return;
        }
        
        // Inactive lists can't load avatars, so the update, and the StopLoading for the
        // StartLoading sent earlier, wait until the list is shown again.
        if (!gameObject.activeInHierarchy) {
            _refreshWhenShown = true;
            return;
        }
        _refreshWhenShown = false;
        var leaderboard = _leaderboardService.Leaderboard;
        
        var i = 0;
        foreach (var player in leaderboard) {
            var cell = _listContainer.GetPooledListEntry<LeaderboardCell>(i, _diContainer);
            cell.Init(player);
            StartCoroutine(cell.LoadAvatar());
                
            i++;
            // _poolSize grows by one each time the row count passes it, so it ends at the largest
            // count seen. For example, 10 entries after a 12-entry fill leave it at 12, and rows
            // 10 and 11 are deactivated by the loop below.
            if (i > _poolSize) {
                _poolSize++;
            }
        }

        // Rows past this fill's last entry, up to _poolSize, are deactivated rather than
        // destroyed.
        for (; i < _poolSize; i++) {
            var cell = _listContainer.GetPooledListEntry<LeaderboardCell>(i, _diContainer);
            cell.gameObject.SetActive(false);
        }
        GameMessage.SendMsgUp(gameObject, new StopLoading());
    }

    public void Extend(List<LeaderboardEntry> newEntries) {
        // The new entries are expected to already sit at the end of the service's list, so their
        // rows follow the old ones. For example, 30 entries with 10 new start at row 20.
        var i = _leaderboardService.Leaderboard.Count - newEntries.Count;
        
        foreach (var player in newEntries) {
            var cell = _listContainer.GetPooledListEntry<LeaderboardCell>(i, _diContainer);
            cell.Init(player);
            StartCoroutine(cell.LoadAvatar());
                
            i++;
            if (i > _poolSize) {
                _poolSize++;
            }
        }

        for (; i < _poolSize; i++) {
            var cell = _listContainer.GetPooledListEntry<LeaderboardCell>(i, _diContainer);
            cell.gameObject.SetActive(false);
        }
        
        GameMessage.SendMsgUp(gameObject, new StopLoading());
    }

    public void Prepend(List<LeaderboardEntry> newEntries) {
        var i = _leaderboardService.Leaderboard.Count - newEntries.Count;
        
        foreach (var player in newEntries) {
            var cell = _listContainer.GetPooledListEntry<LeaderboardCell>(i, _diContainer);
            // Each new row is moved to the top of the container in turn, so the last new entry
            // ends up first and the older rows stay below all of them.
            cell.transform.SetAsFirstSibling();
            cell.Init(player);
            StartCoroutine(cell.LoadAvatar());
                
            i++;
            if (i > _poolSize) {
                _poolSize++;
            }
        }

        for (; i < _poolSize; i++) {
            var cell = _listContainer.GetPooledListEntry<LeaderboardCell>(i, _diContainer);
            cell.gameObject.SetActive(false);
        }
        
        GameMessage.SendMsgUp(gameObject, new StopLoading());
    }
    
    /// <summary>
    /// True until a fill has placed at least one row. _poolSize never goes down, so deactivating
    /// rows later doesn't make this true again.
    /// </summary>
    public bool IsEmpty() {
        return _poolSize == 0;
    }
}
