using Game.Assets.Game.CoreLogic;
using Game.CoreLogic;
using Game.Services;
using Game.UI.Events;
using UnityEngine;
using PlayerState = Game.CoreLogic.PlayerState;

/// <summary>
/// Component with no behaviour of its own.
/// </summary>
public class AutoPlay : MonoBehaviour {
    
	void Start () {
	}
	
	void Update () {
	}
}
