/*
 * Fades a full-screen overlay in and out around scene changes, so the swap happens behind it. A
 * single Controller, made by CreateCurtains, loads the Curtains scene additively and finds its
 * CurtainsScene component. The controller's methods forward to that component, so they need
 * IsReady to be true first. A change closes the overlay, loads the new root scene through the
 * director, and opens the overlay again. Only after that is the new root told that its transition
 * has finished, and the _inTransition flag turns away a second change while one is running.
 */
using System.Collections;
using AiUnity.Common.Patterns;
using AiUnity.NLog.Core;
using Shared.Scripts;
using Shared.Scripts.Services;
using Shared.Scripts.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;
using Coroutine = UnityEngine.Coroutine;

namespace Shared.Scenes.Curtains
{
	public class CurtainsScene : MonoBehaviour
	{
		public static readonly string Name = "Curtains";

		[Inject] private SceneDirector _director = null;
		[Inject] private FrameRateService _fpsService = null;

		[SerializeField] private CanvasGroup Canvas = null;

		/// <summary>
		/// Set by ChangeScene and ChangeSceneT and cleared at the end of their routines; Open and
		/// Close ignore it.
		/// </summary>
		private bool _inTransition = false;

		public class Controller : ICurtainsController, ICurtains
		{
			private bool _loaded = false;
			private CurtainsScene _scene;

			private NLogger _logger;

			public Controller()
			{
			}

			private NLogger logger
			{
				get
				{
					_logger = _logger ?? NLogManager.Instance.GetLogger(this);
					return _logger;
				}
			}

			public Coroutine ChangeScene<T>() where T : SceneRoot
			{
				return _scene.ChangeScene<T>();
			}

			public Coroutine ChangeSceneT<T, TP>(TP param) where T : SceneRootT<TP>
			{
				return _scene.ChangeSceneT<T, TP>( param );
			}

			public Coroutine Open()
			{
				return _scene.Open();
			}

			public Coroutine Close()
			{
				return _scene.Close();
			}

			/// <summary>
			/// _scene stays null until LoadRoutine finishes, so forwarding calls made before this
			/// is true fail.
			/// </summary>
			public bool IsReady { get { return _loaded; } }

			private IEnumerator LoadRoutine()
			{
				yield return SceneManager.LoadSceneAsync( Name, LoadSceneMode.Additive );
				var curtainsScene = SceneManager.GetSceneByName(Name);
				// Waits frames until the loaded scene has root objects, because the component is
				// read from the first root.
				while (curtainsScene.rootCount == 0)
				{
					yield return null;
				}

				var curtainObjects = curtainsScene.GetRootGameObjects();
				_scene = curtainObjects[ 0 ].GetComponent<CurtainsScene>();
				_loaded = true;
			}

			public void Load( IAsyncRunner runner )
			{
				logger.Info( "Creating curtains" );
				runner.StartCoroutine( LoadRoutine() );
			}
		}

		private IEnumerator ChangeSceneRoutine<T>() where T : SceneRoot
		{
			yield return StartCoroutine( CloseRoutine() );

			var loadOp = _director.LoadNewRootScene<T>();
			yield return loadOp;

			yield return StartCoroutine( OpenRoutine() );

			// Cleared before TransitionInComplete, so the new root can start another change from
			// that callback.
			_inTransition = false;
			loadOp.Root.TransitionInComplete();
		}

		public Coroutine ChangeScene<T>() where T : SceneRoot
		{
			// A call made during a running change returns null instead of a coroutine, so callers
			// cannot always yield on the result.
			if ( _inTransition == true )
			{
				return null;
			}

			_inTransition = true;
			return StartCoroutine( ChangeSceneRoutine<T>() );
		}

		private IEnumerator ChangeSceneRoutineT<T, TP>( TP param ) where T : SceneRootT<TP>
		{
			yield return StartCoroutine( CloseRoutine() );

			var loadOp = _director.LoadNewRootSceneT<T, TP>( param );
			yield return loadOp;

			yield return StartCoroutine( OpenRoutine() );

			_inTransition = false;
			loadOp.Root.TransitionInComplete();
		}

		public Coroutine ChangeSceneT<T, TP>( TP param ) where T : SceneRootT<TP>
		{
			if ( _inTransition == true )
			{
				return null;
			}

			_inTransition = true;
			return StartCoroutine( ChangeSceneRoutineT<T, TP>( param ) );
		}

		private IEnumerator OpenRoutine()
		{
			// Registers with the frame rate service at medium priority for the length of the fade
			// and removes itself at the end.
			_fpsService.PushObject( this, FrameRatePriority.Medium );
			
			Canvas.alpha = 1f;
			// Alpha drops by twice the smoothed frame time each frame, so the fade takes about
			// half a second; at 60 frames per second that is about 0.033 per frame, roughly 30
			// frames.
			while ( Canvas.alpha > 0f )
			{
				Canvas.alpha -= Time.smoothDeltaTime * 2.0f;
				yield return null;
			}
			
			_fpsService.PopObject( this );
		}

		public Coroutine Open()
		{
			return StartCoroutine( OpenRoutine() );
		}

		private IEnumerator CloseRoutine()
		{
			_fpsService.PushObject( this, FrameRatePriority.Medium );
			
			Canvas.alpha = 0f;
			while ( Canvas.alpha < 1f )
			{
				Canvas.alpha += Time.smoothDeltaTime * 2.0f;
				yield return null;
			}
			
			_fpsService.PopObject( this );
		}

		public Coroutine Close()
		{
			return StartCoroutine( CloseRoutine() );
		}

		private void Start()
		{
			// Keeps the overlay alive across later scene loads and starts it transparent.
			DontDestroyOnLoad( gameObject );
			Canvas.alpha = 0f;
		}

		private static Controller _controllerInstance;

		public static ICurtainsController CreateCurtains( IAsyncRunner runner )
		{
			// Later calls return the existing controller and ignore the runner passed in.
			if ( _controllerInstance == null )
			{
				_controllerInstance = new Controller();
				_controllerInstance.Load( runner );
			}

			return _controllerInstance;
		}
	}
}
