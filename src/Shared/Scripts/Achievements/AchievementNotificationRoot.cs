/*
 * Shows queued achievement unlocks one at a time through visuals that subclasses define. Update
 * starts the next queued ID whenever nothing is shown. Each notification plays a sound, fills the
 * display from the achievement's current state, and stays for _displayTime seconds (3 by default)
 * or until DismissNotification before transitioning out. _isShown stays true until the subclass
 * calls TransitionOut's completion callback, so the next notification waits for the exit
 * animation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Game.Localisation;
using LoveLetter.Scripts.Audio;
using Shared.Scripts.Achievements;
using UnityEngine;
using Zenject;

namespace Shared.Scripts.Achievements
{
	public abstract class AchievementNotificationRoot : SceneRoot
	{
		[Inject] protected AchievementService _achievements;
		[Inject] protected LLSFXService _sfx;

		protected float _displayTime = 3.0f;
		private Queue<string> _achievementQueue = new Queue<string>();
		private bool _isShown = false;
		private bool _dismissNotification = false;
		private string _shownAchievement;

		protected abstract void UpdateDisplayedAchievement(Achievement achievement);
		protected abstract void TransitionIn();
		protected abstract void TransitionOut(Action onComplete);


		public void Update()
		{
			if ( _achievementQueue.Count > 0 && _isShown == false )
			{
				StartCoroutine( ShowNotification( _achievementQueue.Dequeue() ) );
			}
		}

		private IEnumerator ShowNotification( string achievementID )
		{
			_isShown = true;
			_dismissNotification = false;
			_shownAchievement = achievementID;
			_sfx.PlayEffect( LLSFXRepo.EventSoundEffect.GetAccolade, 0 );
			
			AchievementStateData achievement = _achievements.GetAchievement( achievementID );
			UpdateDisplayedAchievement( achievement.currentState );

			TransitionIn();

			float t = 0.0f;
			// The dismiss flag is cleared when each notification starts, so a dismissal only ends
			// the one on screen.
			while ( t <= _displayTime && _dismissNotification == false )
			{
				yield return null;
				t += Time.deltaTime;
			}
			
			TransitionOut( () =>
			{
				_isShown = false;
				_shownAchievement = null;
			} );
		}

		public void QueueUnlock( string achievementID )
		{
			_achievementQueue.Enqueue( achievementID );
		}

		/// <summary>
		/// Waits for this ID to appear on screen and then for it to leave, so a caller can yield on
		/// the whole display.
		/// </summary>
		public IEnumerator DisplayUnlock( string achievementID )
		{
			QueueUnlock( achievementID );

			while ( _shownAchievement != achievementID ||
			        _isShown == false )
			{
				yield return null;
			}

			while ( _shownAchievement == achievementID )
			{
				yield return null;
			}
		}

		public void DismissNotification()
		{
			_dismissNotification = true;
		}
	}
}
