/*
 * Empty MonoBehaviour: its Start and Update hooks do nothing.
 */
using Assets.Game.CoreLogic;
using Game.CoreLogic;
using Game.UI.Events;
using UnityEngine;

public class AutoPlay : MonoBehaviour {
    
	void Start () {
	}
	
	void Update () {
	}
}
