/*
 * Base for services that load asynchronously after the services they depend on. Zenject calls
 * Initialize, which runs LoadService on the coroutine runner. LoadService waits until every
 * injected AsyncService has its Ready signal triggered, runs the subclass's LoadRoutine, logs how
 * long that took and triggers Ready. Services that inject each other in a cycle would each wait
 * forever.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AiUnity.Common.Patterns;
using AiUnity.NLog.Core;
using ModestTree;
using Sirenix.Utilities;
using UnityEngine;
using Zenject;

namespace Shared.Scripts
{
	public class AsyncService : IInitializable
	{
		[Inject] private CoroutineRunner _coroutineRunner = null;

		private NLogger _logger;

		private NLogger logger
		{
			get
			{
				_logger = _logger ?? NLogManager.Instance.GetLogger(this);
				return _logger;
			}
		}


		private readonly WaitSignalTrigger _waitSignal = new WaitSignalTrigger();

		public void Initialize()
		{
			_coroutineRunner.Run( LoadService() );
		}
		private IEnumerator WaitForDependencies()
		{
			var waitingOn = new List<AsyncService>();

			var type = this.GetType();
			var fields = new List<FieldInfo>();
			fields.AddRange(type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance));
			
			// GetFields on the derived type does not return private fields declared on base
			// classes, so each parent type is scanned too.
			foreach (var parentType in type.GetParentTypes())
			{
				fields.AddRange(parentType.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance));
			}
			
			foreach (var field in fields)
			{
				if (!field.IsDefined(typeof(InjectAttribute), false))
				{
					continue;
				}

				if (field.FieldType.InheritsFrom(typeof(AsyncService)))
				{
					waitingOn.Add((AsyncService) field.GetValue(this));
				}
			}

			while (waitingOn.Any(s => !s.Ready.Triggered))
			{
				yield return null;
			}

			// Waits one more frame after all dependencies report ready.
			yield return null;
		}

		public IEnumerator LoadService()
		{
			yield return WaitForDependencies();

			var startLoadTime = Time.realtimeSinceStartup;
			yield return LoadRoutine();

			var loadTime = Time.realtimeSinceStartup - startLoadTime;
			logger.Info( "Service Loaded: " + this.GetType().Name + " and took: " + loadTime );

			_waitSignal.Trigger();
		}

		protected virtual IEnumerator LoadRoutine()
		{
			yield return null;
		}

		public WaitSignal Ready
		{
			get { return _waitSignal; }
		}
	}
}
