/*
 * Keeps a window of leaderboard entries fetched page by page from the Nordadex REST leaderboard,
 * and publishes the player's running total score. RefreshLeaderboard and
 * RefreshUserCentredLeaderboard load one page into Leaderboard and _paginatedLeaderboard.
 * GetNextLeaderboardSection and GetPrevLeaderboardSection then extend that list on either side, so
 * they need a successful load first. Publishing chains three requests: read the stored
 * "ScoreToDate", publish the new score added to it, then write the sum back. Non-API failures in
 * that chain retry after one second through a coroutine. Errors reach Log, which Initialize routes
 * to NLog warnings, with API error codes turned into localised "ASM_" texts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AiUnity.Common.Patterns;
using AiUnity.NLog.Core;
using TorsaNix.RestApi;
using TorsaNix.RestApi.GameLeaderboard;
using TorsaNix.Utils;
using TorsaNix.Web;
using LoveLetter;
using Game.Localisation;
using Shared.Nordadex;
using Shared.Scripts.Services;
using UnityEngine;
using Zenject;
using GameLeaderboardPlayer = TorsaNix.RestApi.GameLeaderboard.Player;

public class LeaderboardService : MultifunctionLogging, IInitializable
{
    [Inject] private NordadexService _nordadex;
    [Inject] private CoroutineRunner _coroutineRunner;
    [Inject] private UserService _userService;
    [Inject] private LLLocalisationService _localisation;
    [Inject] private NetStatService _netStat;
    /// <summary>
    /// Rank the caller should focus on: 1 after Initialize or RefreshLeaderboard, the user's own
    /// rank after a user-centred refresh, and the fourth entry's rank after paging backwards.
    /// </summary>
    public int FocussedRank;
        
    public readonly int PageSize = 15;

    /// <summary>
    /// Response of the most recent successful fetch of any kind. Each fetch replaces it, so
    /// TotalElement reflects the latest page.
    /// </summary>
    private PaginatedResult<GameLeaderboardPlayer> _paginatedLeaderboard;
    private NLogger _logger;
    /// <summary>
    /// Created on first use and reused afterwards.
    /// </summary>
    private NLogger logger => _logger = _logger != null ? _logger : NLogManager.Instance.GetLogger(this);

    public int? GetLeaderboardSize()
    {
        // Null until a page has been fetched successfully.
        return _paginatedLeaderboard?.TotalElement;
    }

    /// <summary>
    /// Set to null by any failed fetch, so the next and previous section calls need a fresh refresh
    /// after an error.
    /// </summary>
    public List<LeaderboardEntry> Leaderboard { get; private set; }

    public void Initialize()
    {
        // Messages passed to Log from this service and from the Nordadex service end up as warnings
        // in the NLog logger.
        LogFunctions.Add(log => { logger.Warn(log); });
        // Messages logged by the Nordadex service go through this service's Log and so reach the
        // same warning output.
        _nordadex.LogFunctions.Add(Log);
        FocussedRank = 1;
    }

    public void RefreshLeaderboard(Action OnComplete)
    {
        FocussedRank = 1;
        FetchLeaderboardSection(0, PageSize, OnComplete);
    }

    public void RefreshUserCentredLeaderboard(Action OnComplete)
    {
        // When logged out, the message is logged and OnComplete is never called.
        if (!_userService.IsLoggedIn())
        {
            Log(_localisation.GetText("ASM_API005"));
            return;
        }

        _nordadex.CheckAuthorisation(() =>
        {
            var leaderboardScoreEndpoint = new LeaderboardGetRankAndScoreEndpoint(_nordadex.OAuthGate,
                _nordadex.NetworkParameters, _userService.UserUID, CalmeFenGlobalSettings.GameShortName,
                CalmeFenGlobalSettings.LeaderboardName, Period.ever);
            leaderboardScoreEndpoint.Execute((result, webError) =>
            {
                if (webError != null)
                {
                    if (webError is RentaBex.Common.Plugin.Domain.ApiResponseError)
                    {
                        // API004 gets its own text key, ASM_API004b. Every other code maps
                        // directly to "ASM_" plus the code.
                        if (webError.ToChildError<RentaBex.Common.Plugin.Domain.ApiResponseError>().error_code
                            .Equals("API004"))
                            Log(_localisation.GetText("ASM_API004b"));
                        else
                            Log(_localisation.GetText("ASM_" +
                                                       webError.ToChildError<RentaBex.Common.Plugin.Domain
                                                           .ApiResponseError>().error_code));
                    }
                    else
                    {
                        Log(webError.GetOAuthError.error_description);
                    }

                    return;
                }

                FocussedRank = result.Rank;
                // Centres the page on the user. For example, rank 40 with PageSize 15 gives 15/2 =
                // 7 and a start of 40 - 7 - 1 = 32.
                var start = FocussedRank - PageSize / 2 - 1;
                if (start < 1) start = 1;

                // Keeps the page inside the board, using TotalElement from the previously loaded
                // page, so a page must already be loaded. With 45 entries, min(45 - 15 + 1, 32) =
                // 31, so the last page, ranks 31 to 45, is shown.
                start = Math.Max(1, Math.Min(_paginatedLeaderboard.TotalElement - PageSize + 1, start));
                // The endpoint takes a zero-based offset, so start, a one-based rank, is reduced
                // by one.
                FetchLeaderboardSection(start - 1, PageSize, OnComplete);
            });
        });
    }

    /// <summary>
    /// start is a zero-based offset into the board. On error the list is cleared, the error is
    /// logged and OnComplete is not called.
    /// </summary>
    private void FetchLeaderboardSection(int start, int size, Action OnComplete)
    {
        var limitedLeaderboardEndpoint = new LeaderboardRequestGivenGameEndpoint(_nordadex.OAuthGate,
            _nordadex.NetworkParameters, CalmeFenGlobalSettings.GameShortName, CalmeFenGlobalSettings.LeaderboardName,
            Period.ever, start, size);
        limitedLeaderboardEndpoint.Execute((paginatedResult, webError) =>
        {
            if (webError != null)
            {
                Leaderboard = null;

                if (webError is RentaBex.Common.Plugin.Domain.ApiResponseError)
                    Log(_localisation.GetText("ASM_" +
                                               webError.ToChildError<RentaBex.Common.Plugin.Domain
                                                   .ApiResponseError>().error_code));
                else if (webError.GetOAuthError != null)
                    Log(webError.GetOAuthError.error_description);
                else
                    Log(webError.error);
                return;
            }

            _paginatedLeaderboard = paginatedResult;
            // Replaces the whole list with the fetched page.
            Leaderboard = _paginatedLeaderboard.Elements.Select(player => new LeaderboardEntry(player)).ToList();

            OnComplete();
        });
    }

    public void GetNextLeaderboardSection(Action<List<LeaderboardEntry>> OnComplete)
    {
        // The last held rank doubles as the offset of the next page. For example, if the last
        // entry is rank 15, offset 15 fetches ranks 16 to 30. Leaderboard must be non-null and
        // non-empty.
        var start = Leaderboard[Leaderboard.Count - 1].Rank;

        var nextLeaderboardEndpoint = new LeaderboardRequestGivenGameEndpoint(_nordadex.OAuthGate,
            _nordadex.NetworkParameters, CalmeFenGlobalSettings.GameShortName, CalmeFenGlobalSettings.LeaderboardName,
            Period.ever, start, PageSize);
        nextLeaderboardEndpoint.Execute((paginatedResult, webError) =>
        {
            if (webError != null)
            {
                Leaderboard = null;

                if (webError is RentaBex.Common.Plugin.Domain.ApiResponseError)
                    Log(_localisation.GetText("ASM_" +
                                               webError.ToChildError<RentaBex.Common.Plugin.Domain
                                                   .ApiResponseError>().error_code));
                else if (webError.GetOAuthError != null)
                    Log(webError.GetOAuthError.error_description);
                else
                    Log(webError.error);
                return;
            }

            _paginatedLeaderboard = paginatedResult;
            // A deferred query that is enumerated twice, by AddRange and by ToList. The callback
            // therefore receives entries built separately from the ones added to Leaderboard.
            var newRange = _paginatedLeaderboard.Elements.Select(player => new LeaderboardEntry(player));

            Leaderboard.AddRange(newRange);
            OnComplete(newRange.ToList());
        });
    }

    public void GetPrevLeaderboardSection(Action<List<LeaderboardEntry>> OnComplete)
    {
        // Needs at least four entries in Leaderboard.
        FocussedRank = Leaderboard[3].Rank;

        // Fetches the batch that ends just before the first held rank. If the first rank is 31,
        // start is max(0, 15) = 15 and the batch size is 15, giving ranks 16 to 30. If the first
        // rank is 10, start is 0 and the batch size is 9. If it is 1, the batch size is 0.
        var start = Math.Max(0, Leaderboard[0].Rank - PageSize - 1);
        var batchSize = Leaderboard[0].Rank - start - 1;

        var prevLeaderboardEndpoint = new LeaderboardRequestGivenGameEndpoint(_nordadex.OAuthGate,
            _nordadex.NetworkParameters, CalmeFenGlobalSettings.GameShortName, CalmeFenGlobalSettings.LeaderboardName,
            Period.ever, start, batchSize);
        prevLeaderboardEndpoint.Execute((paginatedResult, webError) =>
        {
            if (webError != null)
            {
                Leaderboard = null;

                if (webError is RentaBex.Common.Plugin.Domain.ApiResponseError)
                    Log(_localisation.GetText("ASM_" +
                                               webError.ToChildError<RentaBex.Common.Plugin.Domain
                                                   .ApiResponseError>().error_code));
                else if (webError.GetOAuthError != null)
                    Log(webError.GetOAuthError.error_description);
                else
                    Log(webError.error);
                return;
            }

            _paginatedLeaderboard = paginatedResult;
            var newRange = _paginatedLeaderboard.Elements.Select(player => new LeaderboardEntry(player));
            Leaderboard.AddRange(newRange);
            // The new entries were appended at the end, so the list is sorted again by rank.
            Leaderboard = Leaderboard.OrderBy(p => p.Rank).ToList();

            // The callback gets only the new entries, highest rank first, so the one nearest the
            // held list comes first.
            OnComplete(newRange.OrderByDescending(p => p.Rank).ToList());
        });
    }

    /// <summary>
    /// Waits one second of scaled game time and then runs step again with the same score. Every
    /// non-API failure schedules another attempt, so retries continue for as long as that error
    /// recurs.
    /// </summary>
    IEnumerator DelayedRetryPublishScore(Action<int> step, int score)
    {
        yield return new WaitForSeconds(1f);
        step(score);
    }

    public void PublishNewScore(int score)
    {
        // Returns silently when logged out or when NetStatService reports no connection.
        if (!_userService.IsLoggedIn()) return;
        if (_netStat.CurrentStatus == NetStatService.Status.no_connection) return;

        _nordadex.CheckAuthorisation(() =>
        {
            var getDataEndpoint = new GetGameDataEndpoint(_nordadex.OAuthGate, _nordadex.NetworkParameters, CalmeFenGlobalSettings.GameShortName);
            getDataEndpoint.Execute((result, webError) =>
            {
                if (webError != null)
                {
                    if (webError is RentaBex.Common.Plugin.Domain.ApiResponseError)
                        Log(_localisation.GetText("ASM_" + webError.ToChildError<RentaBex.Common.Plugin.Domain.ApiResponseError>().error_code));
                    else
                    {
                        Log(webError.GetOAuthError.error_description);
                        // Only errors that are not ApiResponseError retry. The retry reruns the
                        // whole PublishNewScore, including the login and connection checks.
                        _coroutineRunner.Run(DelayedRetryPublishScore(PublishNewScore, score));
                    }
                    return;
                }

                // The stored total is added to the new score. For example, a stored 120 plus a
                // score of 30 publishes 150, and 150 is then stored. A non-numeric stored value
                // makes int.Parse throw.
                if (result.ContainsKey("ScoreToDate") == true)
                    UpdateLeaderboard(score + int.Parse(result["ScoreToDate"]));
                else
                    UpdateLeaderboard(score);
            });
        });
    }

    void UpdateLeaderboard(int score)
    {
        var scoreBuilder = new LeaderboardScoringInfo.Builder();
        scoreBuilder.Score(score);
        scoreBuilder.When(DateTime.UtcNow);
        var scoreToSend = scoreBuilder.Build(true);

        // If building the score fails, nothing is sent and nothing is logged.
        if (!scoreToSend.HasError)
        {
            var publishScore = new LeaderboardPublishScoreForOnePeriodEndpoint(
                _nordadex.OAuthGate, _nordadex.NetworkParameters, CalmeFenGlobalSettings.GameShortName, CalmeFenGlobalSettings.LeaderboardName,
                Period.ever, scoreToSend.Value);
            publishScore.Execute((result, webError) =>
            {
                if (webError != null)
                {
                    if (webError is RentaBex.Common.Plugin.Domain.ApiResponseError)
                        Log(
                            _localisation.GetText("ASM_" +
                                                   webError
                                                       .ToChildError<RentaBex.Common.Plugin.Domain
                                                           .ApiResponseError>().error_code));
                    else
                    {
                        Log(webError.GetOAuthError.error_description);
                        // Retries only the publish step with the already summed score, without
                        // reading the game data again.
                        _coroutineRunner.Run(DelayedRetryPublishScore(UpdateLeaderboard, score));
                    }
                    return;
                }

                // Runs only after a successful publish. It stores the published total so the next
                // PublishNewScore adds to it.
                UpdateGameData(score);
            });
        }
    }

    void UpdateGameData(int score)
    {
        // Stored as a string, which PublishNewScore reads back with int.Parse.
        var serialisedData = new Dictionary<string, string>
        {
            {"ScoreToDate", score.ToString()}
        };
        
        var setGameDataEndpoint = new SetGameDataEndpoint(_nordadex.OAuthGate, _nordadex.NetworkParameters, CalmeFenGlobalSettings.GameShortName, serialisedData);
        setGameDataEndpoint.Execute((result, webError) =>
        {
            if (webError != null)
            {
                if (webError is RentaBex.Common.Plugin.Domain.ApiResponseError)
                    Log(_localisation.GetText("ASM_" + webError.ToChildError<RentaBex.Common.Plugin.Domain.ApiResponseError>().error_code));
                else
                {
                    Log(webError.GetOAuthError.error_description);
                    _coroutineRunner.Run(DelayedRetryPublishScore(UpdateGameData, score));
                }
                return;
            }
            return;
        });
    }
}
