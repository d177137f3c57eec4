// Stand-in for Zenject's DiContainer and its fluent binders (bindings, AsSingle, NonLazy, injection queue, prefab instantiation).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Zenject
{
    /// <summary>
    /// Records each Bind call as a Binding that the fluent binders fill in, and resolves a contract
    /// by scanning those bindings in order. GetInstance returns the instance stored under the
    /// binding's SingletonKey, or has Create build one by kind and register it before injecting, so
    /// a singleton is handed out while its fields are still being filled. Injection sets [Inject]
    /// fields and properties, base classes first, with member lists cached per type. Queued objects
    /// wait until ResolveRoots builds the NonLazy bindings and drains the queue; after that, queued
    /// objects are injected at once.
    /// </summary>
    internal enum CreationKind { Construct, Instance, Method, NewComponentOnNewGameObject, ScriptableObjectResource }

    internal sealed class Binding
    {
        public readonly List<Type> Contracts = new List<Type>();
        public Type Concrete;
        public CreationKind Kind = CreationKind.Construct;
        public object Instance;
        public Func<InjectContext, object> Method;
        public GameObjectCreationParameters GameObjectParams;
        public string ResourcePath;
        public bool Single, NonLazy;

        /// <summary>AsSingle bindings with the same key share one instance (as Zenject does per concrete type).</summary>
        public object SingletonKey => Kind switch
        {
            CreationKind.Construct => (Kind, Concrete),
            CreationKind.NewComponentOnNewGameObject => (Kind, Concrete),
            CreationKind.ScriptableObjectResource => (Kind, Concrete, ResourcePath),
            _ => this,
        };
    }

    public class DiContainer
    {
        readonly List<Binding> _bindings = new List<Binding>();
        readonly Dictionary<object, object> _singletons = new Dictionary<object, object>();
        readonly List<object> _injectQueue = new List<object>();
        readonly HashSet<object> _queued = new HashSet<object>(ReferenceEqualityComparer.Instance);
        bool _resolvedRoots;

        // ---- binding ----

        public ConcreteIdBinderNonGeneric Bind<TContract>() => Bind(typeof(TContract));
        public ConcreteIdBinderNonGeneric Bind<T1, T2>() => Bind(typeof(T1), typeof(T2));
        public ConcreteIdBinderNonGeneric Bind<T1, T2, T3>() => Bind(typeof(T1), typeof(T2), typeof(T3));
        public ConcreteIdBinderNonGeneric Bind<T1, T2, T3, T4>() => Bind(typeof(T1), typeof(T2), typeof(T3), typeof(T4));
        public ConcreteIdBinderNonGeneric Bind<T1, T2, T3, T4, T5>() => Bind(typeof(T1), typeof(T2), typeof(T3), typeof(T4), typeof(T5));
        public ConcreteIdBinderNonGeneric Bind<T1, T2, T3, T4, T5, T6>() => Bind(typeof(T1), typeof(T2), typeof(T3), typeof(T4), typeof(T5), typeof(T6));

        public ConcreteIdBinderNonGeneric Bind(params Type[] contracts)
        {
            var b = new Binding();
            b.Contracts.AddRange(contracts);
            if (contracts.Length == 1) b.Concrete = contracts[0];
            _bindings.Add(b);
            return new ConcreteIdBinderNonGeneric(this, b);
        }

        /// <summary>Binds every interface of T and T itself to T.</summary>
        public FromBinderNonGeneric BindInterfacesAndSelfTo<T>() => BindInterfacesAndSelfTo(typeof(T));
        public FromBinderNonGeneric BindInterfacesAndSelfTo(Type type)
        {
            var b = new Binding { Concrete = type };
            b.Contracts.AddRange(type.GetInterfaces());
            b.Contracts.Add(type);
            _bindings.Add(b);
            return new FromBinderNonGeneric(this, b);
        }

        /// <summary>Binds every interface of T to T.</summary>
        public FromBinderNonGeneric BindInterfacesTo<T>()
        {
            var b = new Binding { Concrete = typeof(T) };
            b.Contracts.AddRange(typeof(T).GetInterfaces());
            _bindings.Add(b);
            return new FromBinderNonGeneric(this, b);
        }

        public void BindInstance<T>(T instance) => Bind(typeof(T)).FromInstance(instance);

        /// <summary>
        /// Looks only in this container; unlike Zenject, there are no parent containers to search.
        /// </summary>
        public bool HasBinding<TContract>() => typeof(TContract) == typeof(DiContainer) || BindingsFor(typeof(TContract)).Any();

        // ---- injection ----

        /// <summary>Injects obj when the container is resolved (or when obj is first resolved, if earlier).</summary>
        public void QueueForInject(object instance)
        {
            if (instance == null) return;
            if (_resolvedRoots) { Inject(instance); return; }
            if (_queued.Add(instance)) _injectQueue.Add(instance);
        }

        /// <summary>Fills the [Inject] fields of obj, including those declared in its base classes.</summary>
        public void Inject(object injectable)
        {
            if (injectable == null) throw new ArgumentNullException(nameof(injectable));
            _queued.Remove(injectable);
            // Only fields and properties are filled; [Inject] methods are never called here,
            // unlike Zenject, which calls them after member injection.
            foreach (var member in InjectMembers(injectable.GetType()))
            {
                if (member.Field != null)
                {
                    if (TryResolveMember(member.Field.FieldType, injectable, member.Optional, out var value)) member.Field.SetValue(injectable, value);
                }
                else if (TryResolveMember(member.Property.PropertyType, injectable, member.Optional, out var value)) member.Property.SetValue(injectable, value);
            }
        }

        sealed class InjectMember { public FieldInfo Field; public PropertyInfo Property; public bool Optional; }
        static readonly Dictionary<Type, List<InjectMember>> _memberCache = new Dictionary<Type, List<InjectMember>>();

        /// <summary>The [Inject] fields and properties of the type and its base classes, base classes first.</summary>
        static List<InjectMember> InjectMembers(Type type)
        {
            lock (_memberCache)
            {
                if (_memberCache.TryGetValue(type, out var cached)) return cached;
                var result = new List<InjectMember>();
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                var chain = new List<Type>();
                for (var t = type; t != null && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
                foreach (var t in chain)
                {
                    foreach (var f in t.GetFields(flags))
                    {
                        var attr = f.GetCustomAttribute<InjectAttribute>(false);
                        if (attr != null) result.Add(new InjectMember { Field = f, Optional = attr.Optional });
                    }
                    foreach (var p in t.GetProperties(flags))
                    {
                        var attr = p.GetCustomAttribute<InjectAttribute>(false);
                        if (attr != null && p.SetMethod != null) result.Add(new InjectMember { Property = p, Optional = attr.Optional });
                    }
                }
                _memberCache[type] = result;
                return result;
            }
        }

        /// <summary>Injects every MonoBehaviour on go and its children, inactive ones too.</summary>
        public void InjectGameObject(GameObject gameObject)
        {
            foreach (var mb in HierarchyComponents<MonoBehaviour>(gameObject)) Inject(mb);
        }

        /// <summary>The components of type T on go and every descendant (inactive included), parents first.</summary>
        static List<T> HierarchyComponents<T>(GameObject go)
        {
            var result = new List<T>();
            void Walk(Transform t)
            {
                result.AddRange(t.gameObject.GetComponents<T>());
                foreach (Transform child in t) Walk(child);
            }
            Walk(go.transform);
            return result;
        }

        public T InjectGameObjectForComponent<T>(GameObject gameObject) where T : Component
        {
            InjectGameObject(gameObject);
            return HierarchyComponents<T>(gameObject).FirstOrDefault();
        }

        // ---- resolving ----

        public T Resolve<T>() => (T)Resolve(typeof(T));

        public object Resolve(Type contract)
        {
            if (contract == typeof(DiContainer)) return this;
            var matches = SingleMatches(contract);
            if (matches.Count == 0) throw new ZenjectException($"Unable to resolve '{TypeName(contract)}': no binding.");
            if (matches.Count > 1) throw new ZenjectException($"Found multiple matches when only one was expected for type '{TypeName(contract)}'.");
            return GetInstance(matches[0]);
        }

        public T TryResolve<T>() where T : class
        {
            if (typeof(T) == typeof(DiContainer)) return this as T;
            var matches = SingleMatches(typeof(T));
            // Gives null when several bindings match, where Zenject's TryResolve throws on
            // multiple matches.
            return matches.Count == 1 ? (T)GetInstance(matches[0]) : null;
        }

        /// <summary>The instances of every binding for the contract, in binding order.</summary>
        public List<T> ResolveAll<T>() => BindingsFor(typeof(T)).Select(b => (T)GetInstance(b)).ToList();

        internal List<T> ResolveUniqueAll<T>()
        {
            var result = new List<T>();
            var seen = new HashSet<object>(ReferenceEqualityComparer.Instance);
            foreach (var item in ResolveAll<T>()) if (item != null && seen.Add(item)) result.Add(item);
            return result;
        }

        /// <summary>Creates the NonLazy bindings and injects what was queued (the end of installing).</summary>
        internal void ResolveRoots()
        {
            foreach (var b in _bindings.Where(b => b.NonLazy).ToList()) GetInstance(b);
            while (_injectQueue.Count > 0)
            {
                var obj = _injectQueue[0];
                _injectQueue.RemoveAt(0);
                if (_queued.Contains(obj)) Inject(obj);
            }
            _resolvedRoots = true;
        }

        IEnumerable<Binding> BindingsFor(Type contract) => _bindings.Where(b => b.Contracts.Contains(contract));

        /// <summary>The bindings for a single-instance request; several AsSingle bindings of one concrete type count once.</summary>
        List<Binding> SingleMatches(Type contract)
        {
            var matches = BindingsFor(contract).ToList();
            if (matches.Count > 1 && matches.All(b => b.Single && Equals(b.SingletonKey, matches[0].SingletonKey))) matches.RemoveRange(1, matches.Count - 1);
            return matches;
        }

        bool TryResolveMember(Type type, object target, bool optional, out object value)
        {
            value = null;
            if (type == typeof(DiContainer)) { value = this; return true; }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var element = type.GetGenericArguments()[0];
                var list = (System.Collections.IList)Activator.CreateInstance(type);
                foreach (var b in BindingsFor(element).ToList()) list.Add(GetInstance(b));
                value = list;
                return true;
            }
            if (type.IsArray)
            {
                var element = type.GetElementType();
                var items = BindingsFor(element).ToList().Select(GetInstance).ToList();
                var array = Array.CreateInstance(element, items.Count);
                for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
                value = array;
                return true;
            }
            var matches = SingleMatches(type);
            if (matches.Count == 0)
            {
                if (optional) return false;
                throw new ZenjectException($"Unable to resolve '{TypeName(type)}' while injecting '{TypeName(target.GetType())}': no binding.");
            }
            if (matches.Count > 1)
                throw new ZenjectException($"Found multiple matches for '{TypeName(type)}' while injecting '{TypeName(target.GetType())}'.");
            value = GetInstance(matches[0]);
            return true;
        }

        object GetInstance(Binding b)
        {
            if (b.Single && _singletons.TryGetValue(b.SingletonKey, out var existing))
            {
                if (existing != null && _queued.Contains(existing)) Inject(existing);
                return existing;
            }
            return Create(b);
        }

        object Create(Binding b)
        {
            switch (b.Kind)
            {
                case CreationKind.Instance:
                    Register(b, b.Instance);
                    if (b.Instance != null && _queued.Contains(b.Instance)) Inject(b.Instance);
                    return b.Instance;

                case CreationKind.Method:
                {
                    var obj = b.Method(new InjectContext { Container = this, MemberType = b.Contracts.FirstOrDefault() });
                    Register(b, obj);
                    return obj;
                }

                case CreationKind.ScriptableObjectResource:
                {
                    var obj = Resources.Load(b.ResourcePath, b.Concrete);
                    if (obj == null)
                        throw new ZenjectException($"Could not find resource of type '{TypeName(b.Concrete)}' at path '{b.ResourcePath}'.");
                    Register(b, obj);
                    Inject(obj);
                    return obj;
                }

                case CreationKind.NewComponentOnNewGameObject:
                {
                    var go = new GameObject(b.GameObjectParams?.Name ?? b.Concrete.Name);
                    go.SetActive(false);
                    if (b.GameObjectParams?.ParentTransform != null) go.transform.SetParent(b.GameObjectParams.ParentTransform, false);
                    var component = go.AddComponent(b.Concrete);
                    Register(b, component);
                    Inject(component);
                    foreach (var mb in HierarchyComponents<MonoBehaviour>(go)) if (!ReferenceEquals(mb, component)) Inject(mb);
                    go.SetActive(true);
                    return component;
                }

                default:
                {
                    if (b.Concrete == null) throw new ZenjectException($"Binding for '{string.Join(", ", b.Contracts.Select(TypeName))}' has no concrete type.");
                    if (typeof(Component).IsAssignableFrom(b.Concrete))
                        throw new ZenjectException($"Cannot construct component type '{TypeName(b.Concrete)}' with new; use FromNewComponentOnNewGameObject.");
                    if (b.Concrete.IsAbstract || b.Concrete.IsInterface)
                        throw new ZenjectException($"Cannot construct abstract type '{TypeName(b.Concrete)}'.");
                    var obj = Construct(b.Concrete);
                    Register(b, obj);
                    Inject(obj);
                    return obj;
                }
            }
        }

        void Register(Binding b, object obj)
        {
            if (b.Single) _singletons[b.SingletonKey] = obj;
        }

        object Construct(Type type)
        {
            var ctors = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            var noArgs = ctors.FirstOrDefault(c => c.GetParameters().Length == 0);
            // A parameterless constructor wins even when another constructor is marked [Inject],
            // unlike Zenject, which uses the marked one.
            if (noArgs != null) return noArgs.Invoke(null);
            var ctor = ctors.FirstOrDefault(c => c.IsDefined(typeof(InjectAttribute), false))
                       ?? ctors.Where(c => c.IsPublic).OrderBy(c => c.GetParameters().Length).FirstOrDefault();
            if (ctor == null) throw new ZenjectException($"No usable constructor on '{TypeName(type)}'.");
            var args = ctor.GetParameters().Select(p => TryResolveMember(p.ParameterType, type, false, out var v) ? v : null).ToArray();
            return ctor.Invoke(args);
        }

        // ---- instantiation ----

        /// <summary>Creates a T with new and injects it.</summary>
        public T Instantiate<T>() => (T)Instantiate(typeof(T));
        public object Instantiate(Type type)
        {
            var obj = Construct(type);
            Inject(obj);
            return obj;
        }

        /// <summary>Clones prefab under parent, injects the copy (before its Awake), and returns it.</summary>
        public GameObject InstantiatePrefab(UnityEngine.Object prefab) => InstantiatePrefab(prefab, null);
        public GameObject InstantiatePrefab(UnityEngine.Object prefab, Transform parentTransform)
        {
            if (prefab == null) throw new ZenjectException("InstantiatePrefab was given a null prefab.");
            // The copy is made under an inactive holder so that it is injected before Awake/OnEnable.
            var holder = new GameObject("ZenjectTempParent");
            holder.SetActive(false);
            try
            {
                var copy = UnityEngine.Object.Instantiate(prefab, holder.transform);
                var go = copy as GameObject ?? (copy as Component)?.gameObject;
                if (go == null) throw new ZenjectException($"Prefab '{prefab.name}' is not a GameObject or Component.");
                InjectGameObject(go);
                go.transform.SetParent(parentTransform, false);
                return go;
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(holder);
            }
        }

        public T InstantiatePrefabForComponent<T>(UnityEngine.Object prefab) => InstantiatePrefabForComponent<T>(prefab, null);
        public T InstantiatePrefabForComponent<T>(UnityEngine.Object prefab, Transform parentTransform)
        {
            var go = InstantiatePrefab(prefab, parentTransform);
            var found = HierarchyComponents<T>(go).FirstOrDefault();
            if (found == null) throw new ZenjectException($"Could not find component '{TypeName(typeof(T))}' on prefab '{prefab.name}'.");
            return found;
        }

        /// <summary>Adds a T to gameObject and injects it before its Awake.</summary>
        public T InstantiateComponent<T>(GameObject gameObject) where T : Component
        {
            bool wasActive = gameObject.activeSelf;
            if (wasActive) gameObject.SetActive(false);
            var c = gameObject.AddComponent<T>();
            Inject(c);
            if (wasActive) gameObject.SetActive(true);
            return c;
        }

        internal static string TypeName(Type t)
        {
            if (!t.IsGenericType) return t.FullName ?? t.Name;
            var name = t.GetGenericTypeDefinition().FullName ?? t.Name;
            int tick = name.IndexOf('`');
            if (tick >= 0) name = name.Substring(0, tick);
            return name + "<" + string.Join(", ", t.GetGenericArguments().Select(TypeName)) + ">";
        }

    }

    // ---- fluent binders (Bind… → To → From… → AsSingle → NonLazy) ----

    public class NonLazyBinder
    {
        internal readonly DiContainer Container;
        internal readonly Binding BindInfo;
        internal NonLazyBinder(DiContainer container, Binding binding) { Container = container; BindInfo = binding; }

        /// <summary>The binding is created when the container finishes installing.</summary>
        public void NonLazy() { BindInfo.NonLazy = true; }
        public void Lazy() { BindInfo.NonLazy = false; }
    }

    public class ScopeConcreteIdArgConditionCopyNonLazyBinder : NonLazyBinder
    {
        internal ScopeConcreteIdArgConditionCopyNonLazyBinder(DiContainer container, Binding binding) : base(container, binding) { }

        /// <summary>One instance shared by every contract of this binding and every AsSingle binding of the same concrete type.</summary>
        public NonLazyBinder AsSingle() { BindInfo.Single = true; return this; }
        /// <summary>
        /// Same as AsSingle here: the instance is shared with other bindings of the same concrete
        /// type, while Zenject's AsCached keeps one instance per binding.
        /// </summary>
        public NonLazyBinder AsCached() { BindInfo.Single = true; return this; }
        public NonLazyBinder AsTransient() { BindInfo.Single = false; return this; }
    }

    public class FromBinderNonGeneric : ScopeConcreteIdArgConditionCopyNonLazyBinder
    {
        internal FromBinderNonGeneric(DiContainer container, Binding binding) : base(container, binding) { }

        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromInstance(object instance)
        {
            BindInfo.Kind = CreationKind.Instance;
            BindInfo.Instance = instance;
            if (instance != null) BindInfo.Concrete = instance.GetType();
            if (instance != null) Container.QueueForInject(instance);
            return this;
        }

        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromMethod<TConcrete>(Func<InjectContext, TConcrete> method)
        {
            BindInfo.Kind = CreationKind.Method;
            BindInfo.Method = ctx => method(ctx);
            BindInfo.Concrete = typeof(TConcrete);
            return this;
        }

        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromNewComponentOnNewGameObject()
            => FromNewComponentOnNewGameObject(null);
        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromNewComponentOnNewGameObject(GameObjectCreationParameters gameObjectInfo)
        {
            BindInfo.Kind = CreationKind.NewComponentOnNewGameObject;
            BindInfo.GameObjectParams = gameObjectInfo;
            return this;
        }

        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromScriptableObjectResource(string resourcePath)
        {
            BindInfo.Kind = CreationKind.ScriptableObjectResource;
            BindInfo.ResourcePath = resourcePath;
            return this;
        }
    }

    public class ConcreteIdBinderNonGeneric : FromBinderNonGeneric
    {
        internal ConcreteIdBinderNonGeneric(DiContainer container, Binding binding) : base(container, binding) { }

        public FromBinderNonGeneric To<TConcrete>() { BindInfo.Concrete = typeof(TConcrete); return this; }
        public FromBinderNonGeneric To(Type concrete) { BindInfo.Concrete = concrete; return this; }
        public FromBinderNonGeneric ToSelf() => this;
    }
}
