/*
 * A MonoBehaviour with an empty constructor, Start and Update; it does nothing.
 */
using Shared.Scripts.Services;
using UnityEngine;
using Zenject;

public class BuildVersionUI : UnityEngine.MonoBehaviour
{
    public BuildVersionUI()
    {
        
    }
    
    void Start () {
        
    }
	
    void Update () {
		
    }
}
