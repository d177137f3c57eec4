/*
 * Turns game actions into log rows. LogEvent sorts each action into game start, game end or an
 * ordinary move. Each case instantiates a copy of the log item prefab under this object and
 * initialises it for that case. Every row is moved to first sibling, so the newest entry sits on
 * top.
 */
using Game.CoreLogic;
using Game.Localisation;
using UnityEngine;
using Zenject;
using Sirenix.OdinInspector;

public class LLGameLogScrollList : MonoBehaviour
{
    [SerializeField, Required] private LLGameLogItem _logItem;

    [Inject] private LLLocalisationService _localisationService;

    public void LogEvent(GameController gameController, Assets.Game.CoreLogic.GameState gameState, IGameAction action)
    {
        if (action is StartGameMarker)
        {
            LogGameStart();
        }
        else if (action is EndGameMarker)
        {
            var endAction = action as EndGameMarker;
            // The winning player index from the end marker is passed on to the row.
            LogGameEnd(gameController, endAction.WinningPlayerId);
        }
        else
        {
            // Any other action, including types the row may not recognise, is logged as a move
            // together with the current game state.
            LogGameEvent(action, gameState, gameController);
        }
    }

    /// <summary>
    /// Log the creation of a new game
    /// </summary>
    private void LogGameStart()
    {
        // A new row is made for every call, so rows pile up as children of this object.
        var log = Instantiate(_logItem, transform);
        log.InitStartGameLog(_localisationService);
        log.transform.SetAsFirstSibling();
    }

    /// <summary>
    /// Log the end of a game
    /// </summary>
    private void LogGameEnd(GameController gameController, int playerIdx)
    {
        var log = Instantiate(_logItem, transform);
        log.InitEndGameLog(_localisationService, gameController, playerIdx);
        log.transform.SetAsFirstSibling();
    }

    /// <summary>
    /// Log a players move/action
    /// </summary>
    private void LogGameEvent(IGameAction action, Assets.Game.CoreLogic.GameState gameState, GameController gameController)
    {
        var log = Instantiate(_logItem, transform);
        log.InitGameEventLog(_localisationService, gameController, gameState, action);
        log.transform.SetAsFirstSibling();
    }

    /// <summary>
    /// Log a debug message
    /// </summary>
    public void DebugLog(string message)
    {
        var log = Instantiate(_logItem, transform);
        log.InitDebugLog(message);
        log.transform.SetAsFirstSibling();
    }
}
