// Stand-in for Zenject's [Inject], IInitializable/ITickable, InjectContext, GameObjectCreationParameters, MonoInstaller and SceneContext.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenject
{
    /// <summary>Marks a field (in this class or a base class) that the container fills.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public class InjectAttribute : Attribute
    {
        public bool Optional { get; set; }
    }

    public interface IInitializable { void Initialize(); }
    public interface ITickable { void Tick(); }

    /// <summary>Describes the request being resolved; src only receives it as an unused lambda parameter.</summary>
    public class InjectContext
    {
        public DiContainer Container { get; internal set; }
        public Type MemberType { get; internal set; }
        public object ObjectInstance { get; internal set; }
    }

    public class GameObjectCreationParameters
    {
        public string Name { get; set; }
        public Transform ParentTransform { get; set; }
    }

    public class ZenjectException : Exception
    {
        public ZenjectException(string message) : base(message) { }
        public ZenjectException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>A MonoBehaviour whose InstallBindings adds bindings to the context's container.</summary>
    public abstract class MonoInstaller : MonoBehaviour
    {
        [Inject] DiContainer _container;
        protected DiContainer Container => _container;
        internal void SetContainer(DiContainer container) { _container = container; }
        public virtual void InstallBindings() { }
    }

    /// <summary>
    /// The scene's container. Run() runs the MonoInstallers on this GameObject, resolves the NonLazy
    /// bindings and the injection queue, then calls Initialize; Update ticks the ITickables; the
    /// IDisposables are disposed when this object is destroyed or the application quits.
    /// </summary>
    /// <summary>Injects its GameObject from the running scene context on Awake (for scenes loaded without one).</summary>
    public sealed class ZenAutoInjecter : MonoBehaviour
    {
        void Awake()
        {
            SceneContext.Running.RemoveAll(c => c == null);
            if (SceneContext.Running.Count > 0) SceneContext.Running[0].Container.InjectGameObject(gameObject);
        }
    }

    public class SceneContext : MonoBehaviour
    {
        readonly DiContainer _container = new DiContainer();
        bool _hasRun, _disposed;
        readonly List<ITickable> _tickables = new List<ITickable>();
        readonly List<IDisposable> _disposables = new List<IDisposable>();

        public DiContainer Container => _container;
        public bool HasResolved => _hasRun;

        internal static readonly List<SceneContext> Running = new List<SceneContext>();

        public void Run()
        {
            if (_hasRun) throw new ZenjectException("SceneContext.Run called twice");
            _hasRun = true;
            Running.Add(this);
            foreach (var installer in GetComponents<MonoInstaller>())
            {
                installer.SetContainer(_container);
                installer.InstallBindings();
            }
            _container.ResolveRoots();
            _tickables.AddRange(_container.ResolveUniqueAll<ITickable>());
            _disposables.AddRange(_container.ResolveUniqueAll<IDisposable>());
            EngineLoop.Quitting += DisposeAll;
            foreach (var initializable in _container.ResolveUniqueAll<IInitializable>()) initializable.Initialize();
        }

        void Update()
        {
            if (!_hasRun || _disposed) return;
            foreach (var tickable in _tickables.ToArray()) tickable.Tick();
        }

        void OnDestroy() => DisposeAll();

        void DisposeAll()
        {
            if (!_hasRun || _disposed) return;
            _disposed = true;
            EngineLoop.Quitting -= DisposeAll;
            for (int i = _disposables.Count - 1; i >= 0; i--)
            {
                try { _disposables[i].Dispose(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
