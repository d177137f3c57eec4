/*
 * Scene root that opens the cross-promotion "more games" popup on its serialized view when Show is
 * called.
 */
using Zenject;
using Shared.Scripts;
using UnityEngine;
using Sirenix.OdinInspector;
using DG.Tweening;
using RentaBex.CrossPromo.Plugin.View;

public class NordadexCrossPromoRoot : SceneRoot
{
	// Reference to the CrossPromo popup 
	[SerializeField]
	CrossPromoView crossPromo;

	public void Show()
	{
		crossPromo.ShowMoreGamesPopup();
	}

}
