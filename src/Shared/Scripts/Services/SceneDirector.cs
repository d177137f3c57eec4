/*
 * Loads scenes additively, moves their objects into the active scene, injects them and records
 * which roots to unload later. Each load runs as a coroutine behind a SceneLoadOp whose Root is
 * set once the root is found and injected. Root loads, dialogs and web pages all go through
 * ChangeScreen, which counts screens, times the previous one with the game timer and publishes a
 * SceneChangeMessage. Dialog screens stack, so hiding one returns to the screen beneath it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AiUnity.NLog.Core;
using Shared.Scripts;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

namespace Shared.Scripts.Services
{
	/// <summary>
	/// Loads scenes by the name of their root type (after the provider's overrides) and injects
	/// them. A root scene replaces the previous root and every overlay added while it was current;
	/// overlays added before any root stay. Each screen change is published on
	/// CalmeFenChannels.SceneDirector.
	/// </summary>
	public class SceneDirector
	{
		public class SceneLoadOp<T> : CustomYieldInstruction where T : SceneRoot
		{
			public T Root { get; internal set; }

			/// <summary>
			/// Waiting ends when LoadRoutine sets Root, which happens after injection and
			/// bookkeeping and before the root's own Run.
			/// </summary>
			public override bool keepWaiting => Root == null;
		}

		public class SceneChangeMessage
		{
			public string SceneName;
			public string PreviousSceneName;
			public uint ScreenCount;
			public float TimeScreenPreviousSec;
		}

		[Inject] private DiContainer _container = null;
		[Inject] private CoroutineRunner _coroutineRunner = null;
		[Inject] private PubSubService _pubSub = null;
		[Inject] private GameTimerService _gameTimer = null;

		private readonly SceneProvider _provider;
		/// <summary>
		/// Holds overlays added while no root was loaded; nothing here unloads them.
		/// </summary>
		private readonly List<SceneRoot> _persistentScenes = new List<SceneRoot>();
		/// <summary>
		/// Holds the current root and the overlays added after it; all are unloaded by the next
		/// root load.
		/// </summary>
		private readonly List<SceneRoot> _rootScenes = new List<SceneRoot>();
		/// <summary>
		/// Screens to return to as dialogs hide; every root load clears it.
		/// </summary>
		private readonly Stack<string> _previousScreens = new Stack<string>();
		private string _currentScreen = "not_applicable";

		private NLogger _logger;
		private NLogger logger => _logger = _logger ?? NLogManager.Instance.GetLogger(this);

		public uint ScreenCount { get; set; }
		public float PreviousScreenStartTime { get; set; }

		public SceneDirector(SceneProvider provider)
		{
			_provider = provider;
		}

		public SceneLoadOp<T> AddNewScene<T>() where T : SceneRoot
		{
			var op = new SceneLoadOp<T>();
			_coroutineRunner.Run(LoadRoutine(op, false, null));
			return op;
		}

		public SceneLoadOp<T> LoadNewRootScene<T>() where T : SceneRoot
		{
			var op = new SceneLoadOp<T>();
			_coroutineRunner.Run(LoadRoutine(op, true, null));
			return op;
		}

		public SceneLoadOp<T> LoadNewRootSceneT<T, TP>(TP param) where T : SceneRootT<TP>
		{
			var op = new SceneLoadOp<T>();
			_coroutineRunner.Run(LoadRoutine(op, true, root => ((SceneRootT<TP>)root).Parameter = param));
			return op;
		}

		private IEnumerator LoadRoutine<T>(SceneLoadOp<T> op, bool isRoot, Action<SceneRoot> setParameter) where T : SceneRoot
		{
			if (isRoot)
			{
				// The old root and its overlays go before the new scene loads.
				UnloadRootScenes();
			}

			// The provider may map T to another type. The scene is named after that type, while
			// the screen is named after T.
			var sceneName = _provider.GetSceneType(typeof(T)).Name;
			logger.Info("Loading scene " + sceneName);
			yield return SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);

			// The loaded objects join the active scene, so that everything shown lives under the
			// scene container.
			var scene = SceneManager.GetSceneByName(sceneName);
			var objects = scene.GetRootGameObjects();
			foreach (var go in objects)
			{
				SceneManager.MoveGameObjectToScene(go, SceneManager.GetActiveScene());
			}
			// Once emptied, the loaded scene itself is unloaded, and its objects live on in the
			// active scene.
			SceneManager.UnloadSceneAsync(scene);

			// Takes the first root object holding a T, searching inactive children too.
			T root = objects.Select(go => go.GetComponentInChildren<T>(true)).FirstOrDefault(r => r != null);
			if (root == null)
			{
				logger.Error("Scene " + sceneName + " has no " + typeof(T).Name);
				yield break;
			}

			foreach (var go in objects)
			{
				// Every root object is injected, not only the one holding T.
				_container.InjectGameObject(go);
			}

			(isRoot ? _rootScenes : _rootScenes.Count > 0 ? _rootScenes : _persistentScenes).Add(root);
			// The parameter is set after injection and before Run, so Run can read it.
			setParameter?.Invoke(root);

			if (isRoot)
			{
				_previousScreens.Clear();
				ChangeScreen(typeof(T).Name);
			}

			op.Root = root;
			yield return root.Run(isRoot);
		}

		private void UnloadRootScenes()
		{
			foreach (var root in _rootScenes)
			{
				if (root == null)
				{
					continue;
				}

				root.UnloadScene();
				UnityEngine.Object.Destroy(root.transform.root.gameObject);
			}
			_rootScenes.Clear();
		}

		public void OnDialogShown(object dialog)
		{
			// Pushes the current screen, so nested dialogs return in reverse order.
			_previousScreens.Push(_currentScreen);
			ChangeScreen(dialog == null ? "Unknown" : dialog.GetType().Name);
		}

		/// <summary>
		/// Returns to the screen that was current when the dialog was shown.
		/// </summary>
		public void OnDialogHid(object dialog, bool success)
		{
			if (_previousScreens.Count > 0)
			{
				// A hide with no matching show changes nothing.
				ChangeScreen(_previousScreens.Pop());
			}
		}

		public void OnWebPage()
		{
			ChangeScreen("WebPage");
		}

		private void ChangeScreen(string sceneName)
		{
			// Example: a screen entered at 10.0 s of session time and left at 12.5 s reports 2.5.
			// The first message reports ScreenCount 0, previous screen not_applicable, and the
			// time since 0.
			var now = _gameTimer.CurrentSessionTime;
			var message = new SceneChangeMessage
			{
				SceneName = sceneName,
				PreviousSceneName = _currentScreen,
				ScreenCount = ScreenCount++,
				TimeScreenPreviousSec = now - PreviousScreenStartTime
			};
			PreviousScreenStartTime = now;
			_currentScreen = sceneName;
			_pubSub.Publish(CalmeFenChannels.SceneDirector, message);
		}
	}
}
