using Assets.Game.CoreLogic;
using Game.Localisation;
using Game.Data;
using UnityEngine;
using TMPro;
using Sirenix.OdinInspector;
using Game.CoreLogic;
using Shared.Scripts;

/// <summary>
/// Writes one line of the game log text for a round start, a card use, a win, or a debug message.
/// Player names come from GetPlayerName, which reads a static config stored by InitGameEventLog.
/// That means InitEndGameLog needs InitGameEventLog to have run at least once on some instance
/// first.
/// </summary>
public class LLGameLogItem : MonoBehaviour
{
    [ SerializeField, Required ] private TextMeshProUGUI _logItemText;
    /// <summary>
    /// Static, so every log item shares the most recently stored config.
    /// </summary>
    private static GameConfig _config;

    public void InitStartGameLog( LLLocalisationService localisation )
    {
        _logItemText.text = "Starting a new round";
    }

    public void InitGameEventLog( LLLocalisationService localisation, GameController gameController, GameState gameState, IGameAction action )
    {
        _config = gameState.Config;

        // The action is expected to be a UseCardAction; for any other type the cast gives null,
        // and reading CardId then throws.
        UseCardAction useCardAction = action as UseCardAction;

        string log = string.Empty;

        var card = gameState.Index.Get( useCardAction.CardId );
        // The player using the card is taken as the round's current player, not read from the
        // action.
        var sourcePlayer = gameState.Round.CurrentPlayer;
        var targetPlayer = useCardAction.PlayerId;
        string sourcePlayerName = GetPlayerName( sourcePlayer, gameController );
        string targetPlayerName = GetPlayerName( targetPlayer, gameController ); 
        
        string possessive = gameController.IsLocalHuman( sourcePlayer ) ? "your " : "their ";

        log += sourcePlayerName + " used " + possessive + card.Data.Type;

        if( sourcePlayer != targetPlayer )
        {
            log += " against " + targetPlayerName;
        }

        if( card.Data.Type == CardData.eType.Guard )
        {
            // The chosen guard value is shifted down by one before being cast to the enum, so a
            // GuardTargetCard of 3 prints the eType member whose value is 2.
            log += " (" + (CardData.eType)( useCardAction.GuardTargetCard - 1 ) + ")";
        }

        _logItemText.text = log;
    }

    public void InitEndGameLog( LLLocalisationService localisation, GameController gameController, int playerIdx )
    {
        string playerName = GetPlayerName( playerIdx, gameController );

        _logItemText.text = playerName + " won!";
    }

    private string GetPlayerName( int playerIdx, GameController gameController )
    {
        
        string playerName = string.Empty;

        // Checked in order: the local human, then a configured name, then a remote human, then an
        // agent; indices are zero-based, so a remote player at index 1 becomes "Human 1".
        if( gameController.IsLocalHuman( playerIdx ) )
        {
            playerName = "You";
        }
        else if( _config.Players[ playerIdx ].playerName != null )
        {
            // The TextMeshPro nobr tag keeps a multi-word name on one line.
            playerName = "<nobr>" + _config.Players[ playerIdx ].playerName + "</nobr>";
        }
        else if( gameController.IsRemoteHuman( playerIdx ) )
        {
            playerName = "<nobr>Human " + playerIdx + "</nobr>";
        }
        else
        {
            playerName = "<nobr>Agent " + playerIdx + "</nobr>";
        }
        return playerName;
    }

    public void InitDebugLog( string message )
    {
        _logItemText.text = "DEBUG: " + message;
    }
}
