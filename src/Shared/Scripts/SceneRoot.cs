using System.Collections;
using AiUnity.NLog.Core;
using UnityEngine;

namespace Shared.Scripts
{
	/// <summary>
	/// The root component of a scene loaded by the SceneDirector. The director runs PreGo and then
	/// GoRoutine, which calls Go; Ready completes when GoRoutine has finished. A root scene is
	/// transitioning in until the curtains call TransitionInComplete.
	/// </summary>
	public abstract class SceneRoot : MonoBehaviour
	{
		private NLogger _logger;
		protected NLogger logger
		{
			get
			{
				_logger = _logger ?? NLogManager.Instance.GetLogger(this);
				return _logger;
			}
		}

		private readonly AsyncTask _ready = new AsyncTask("Ready");

		public AsyncTask Ready => _ready;

		public bool IsTransitioningIn { get; private set; }

		protected virtual void PreGo()
		{
		}

		protected virtual void Go()
		{
		}

		protected virtual IEnumerator GoRoutine()
		{
			Go();
			yield break;
		}

		protected virtual void Unload()
		{
		}

		protected virtual void RunUpdate()
		{
		}

		public virtual void OnTransitionInComplete()
		{
		}

		public void TransitionInComplete()
		{
			IsTransitioningIn = false;
			OnTransitionInComplete();
		}

		/// <summary>
		/// Run by the director once the scene is loaded and injected.
		/// </summary>
		internal IEnumerator Run(bool transitionIn)
		{
			IsTransitioningIn = transitionIn;
			PreGo();
			yield return GoRoutine();
			_ready.Complete();
		}

		internal void UnloadScene()
		{
			Unload();
		}

		private void Update()
		{
			RunUpdate();
		}
	}
}
