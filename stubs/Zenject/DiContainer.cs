// Stand-in for Zenject: DiContainer (bindings, resolution, constructor and [Inject] method injection, prefabs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenject
{
    public class DiContainer
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        readonly Dictionary<Type, List<Binding>> _bindings = new Dictionary<Type, List<Binding>>();
        readonly Dictionary<Type, object> _singles = new Dictionary<Type, object>();      // AsSingle: one instance per concrete type
        readonly Dictionary<Type, object> _implicitFactories = new Dictionary<Type, object>();
        readonly List<Binding> _nonLazy = new List<Binding>();
        readonly HashSet<Type> _building = new HashSet<Type>();
        readonly ConditionalWeakTable<object, object> _injected = new ConditionalWeakTable<object, object>();
        readonly object _sync = new object();

        internal GameObject Root;   // the scene context's GameObject (FromNewComponentOnRoot)

        public DiContainer() { AddBinding(new Binding { Contract = typeof(DiContainer), Kind = BindKind.Instance, Instance = this }); }

        // ---- binding ----

        public Binder<TContract> Bind<TContract>()
            => new Binder<TContract>(this, AddBinding(new Binding { Contract = typeof(TContract) }));

        public Binder<TContract> Rebind<TContract>()
        {
            lock (_sync) _bindings.Remove(typeof(TContract));
            return Bind<TContract>();
        }

        Binder<TContract> BindFactoryOf<TContract, TFactory>()
            => new Binder<TContract>(this, AddBinding(new Binding { Contract = typeof(TFactory), Kind = BindKind.Factory }));

        public Binder<TContract> BindFactory<TContract, TFactory>() => BindFactoryOf<TContract, TFactory>();
        /// <summary>
        /// The parameter types P1 to P6 are not recorded in the binding; the argument types come
        /// from the factory's Create call when it runs.
        /// </summary>
        public Binder<TContract> BindFactory<P1, TContract, TFactory>() => BindFactoryOf<TContract, TFactory>();
        public Binder<TContract> BindFactory<P1, P2, TContract, TFactory>() => BindFactoryOf<TContract, TFactory>();
        public Binder<TContract> BindFactory<P1, P2, P3, TContract, TFactory>() => BindFactoryOf<TContract, TFactory>();
        public Binder<TContract> BindFactory<P1, P2, P3, P4, TContract, TFactory>() => BindFactoryOf<TContract, TFactory>();
        public Binder<TContract> BindFactory<P1, P2, P3, P4, P5, P6, TContract, TFactory>() => BindFactoryOf<TContract, TFactory>();

        Binding AddBinding(Binding binding)
        {
            lock (_sync)
            {
                if (!_bindings.TryGetValue(binding.Contract, out var list)) _bindings[binding.Contract] = list = new List<Binding>();
                list.Add(binding);
            }
            return binding;
        }

        internal void AddNonLazy(Binding binding) { lock (_sync) _nonLazy.Add(binding); }

        internal void ResolveNonLazy()
        {
            List<Binding> pending;
            lock (_sync) { pending = _nonLazy.ToList(); _nonLazy.Clear(); }
            foreach (var binding in pending) Provide(binding);
        }

        // ---- resolution ----

        public T Resolve<T>() => (T)Resolve(typeof(T));

        // The contract types bound so far (Zenject's AllContracts, as types).
        public IEnumerable<Type> AllContractTypes { get { lock (_sync) return _bindings.Where(b => b.Value.Count > 0).Select(b => b.Key).ToList(); } }

        public object Resolve(Type type)
        {
            lock (_sync)
            {
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(LazyInject<>))
                    return Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { this }, null);
                // When several bindings share one contract, the last one added wins here, unlike
                // Zenject, which throws a ZenjectException on more than one match for a single
                // Resolve.
                if (_bindings.TryGetValue(type, out var list) && list.Count > 0) return Provide(list[list.Count - 1]);
                // Zenject fails to resolve a factory type that was never bound, but this stub
                // builds one on first request and keeps it for later requests of that type.
                if (IsPrefabFactory(type))
                {
                    if (!_implicitFactories.TryGetValue(type, out var factory))
                        _implicitFactories[type] = factory = NewFactory(type, null);
                    return factory;
                }
                throw new ZenjectException($"Unable to resolve '{type}': nothing is bound to it.");
            }
        }

        bool CanResolve(Type type)
            => (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(LazyInject<>))
               || (_bindings.TryGetValue(type, out var list) && list.Count > 0) || IsPrefabFactory(type);

        // An unbound PlaceholderFactory<Object, TComponent> (the UI factories): Create(prefab) clones the prefab.
        static bool IsPrefabFactory(Type type)
        {
            for (var t = type; t != null; t = t.BaseType)
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(PlaceholderFactory<,>))
                {
                    var args = t.GetGenericArguments();
                    return !type.IsAbstract && args[0] == typeof(Object) && typeof(Component).IsAssignableFrom(args[1]);
                }
            return false;
        }

        object Provide(Binding b)
        {
            lock (_sync)
            {
                switch (b.Kind)
                {
                    case BindKind.Instance: return b.Instance;
                    case BindKind.Factory: return b.FactoryInstance ??= NewFactory(b.Contract, b);
                }
                var concrete = b.Concrete ?? b.Contract;
                if (b.Single && _singles.TryGetValue(concrete, out var single)) return single;
                object result;
                switch (b.Kind)
                {
                    case BindKind.NewGameObject: result = NewComponent(concrete, b.Parent, null, null); break;
                    case BindKind.Root:
                        result = (Root ??= new GameObject("Context")).AddComponent(concrete);
                        Inject(result);
                        break;
                    case BindKind.ScriptableObjectResource:
                        result = Resources.Load(b.ResourcePath) as ScriptableObject
                                 ?? throw new ZenjectException($"No ScriptableObject resource at '{b.ResourcePath}' for '{concrete}'.");
                        Inject(result);
                        break;
                    default: result = Instantiate(concrete, null, null); break;
                }
                if (b.Single) _singles[concrete] = result;
                return result;
            }
        }

        // ---- creation ----

        PlaceholderFactoryBase NewFactory(Type factoryType, Binding binding)
        {
            var factory = (PlaceholderFactoryBase)Instantiate(factoryType, null, null);
            factory.Container = this;
            factory.Binding = binding;
            return factory;
        }

        internal object CreateFromFactory(PlaceholderFactoryBase factory, object[] args, Type[] argTypes)
        {
            var b = factory.Binding;
            if (b?.CustomFactory != null)
            {
                lock (_sync) b.CustomFactoryInstance ??= Instantiate(b.CustomFactory, null, null);
                return b.CustomFactory.GetMethod("Create", argTypes).Invoke(b.CustomFactoryInstance, args);
            }
            var concrete = b?.Concrete ?? factory.ValueType;
            if (b == null && argTypes.Length == 1 && argTypes[0] == typeof(Object))
                return InstantiatePrefab((Object)args[0], null).GetComponent(concrete);
            if (concrete.IsAbstract)
                throw new ZenjectException($"'{factory.GetType()}' cannot create '{concrete}': no To<> binding.");
            return typeof(Component).IsAssignableFrom(concrete)
                ? NewComponent(concrete, null, args, argTypes)
                : Instantiate(concrete, args, argTypes);
        }

        object NewComponent(Type type, Transform parent, object[] args, Type[] argTypes)
        {
            var go = new GameObject(type.Name);
            go.SetActive(false);
            if (parent != null) go.transform.SetParent(parent, false);
            var component = go.AddComponent(type);
            Inject(component, args, argTypes);
            go.SetActive(true);
            return component;
        }

        public GameObject InstantiatePrefab(Object prefab, GameObjectCreationParameters parameters)
        {
            var source = prefab as GameObject ?? (prefab as Component)?.gameObject
                         ?? throw new ZenjectException($"Cannot instantiate prefab '{prefab}'.");
            var wasActive = source.activeSelf;
            source.SetActive(false);   // Awake runs after injection, when the clone is activated
            GameObject clone;
            try { clone = parameters?.ParentTransform != null ? Object.Instantiate(source, parameters.ParentTransform) : Object.Instantiate(source); }
            finally { source.SetActive(wasActive); }
            if (parameters?.Name != null) clone.name = parameters.Name;
            foreach (var mb in clone.GetComponentsInChildren<MonoBehaviour>(true)) Inject(mb);
            clone.SetActive(wasActive);
            return clone;
        }

        internal object Instantiate(Type type, object[] args, Type[] argTypes)
        {
            lock (_sync)
            {
                if (!_building.Add(type)) throw new ZenjectException($"Circular dependency while building '{type}'.");
                try
                {
                    var ctors = type.GetConstructors(Members);
                    var ctor = ctors.FirstOrDefault(c => c.IsDefined(typeof(InjectAttribute)))
                               ?? ctors.Where(c => c.GetParameters().All(p => CanResolve(p.ParameterType) || MatchArg(p.ParameterType, argTypes, null) >= 0))
                                       .OrderByDescending(c => c.GetParameters().Length).ThenBy(c => c.IsPublic ? 0 : 1).FirstOrDefault()
                               ?? ctors.OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
                    object instance = ctor == null ? Activator.CreateInstance(type) : ctor.Invoke(Arguments(type, ctor, args, argTypes));
                    Inject(instance, args, argTypes);
                    return instance;
                }
                finally { _building.Remove(type); }
            }
        }

        // ---- injection ----

        internal void Inject(object target, object[] args = null, Type[] argTypes = null)
        {
            lock (_sync)
            {
                // A target that was already injected is skipped here, whereas Zenject's Inject
                // runs the injection again on each call.
                if (!_injected.TryAdd(target, null)) return;
                var chain = new List<Type>();
                for (var t = target.GetType(); t != null && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
                // Only [Inject] methods are called, base types first; Zenject also fills [Inject]
                // fields and properties, which this stub leaves untouched.
                foreach (var t in chain)
                foreach (var method in t.GetMethods(Members).Where(m => m.IsDefined(typeof(InjectAttribute))))
                    method.Invoke(target, Arguments(target.GetType(), method, args, argTypes));
            }
        }

        internal bool IsInjected(object target) { lock (_sync) return _injected.TryGetValue(target, out _); }

        object[] Arguments(Type owner, MethodBase method, object[] args, Type[] argTypes)
        {
            var used = new bool[argTypes?.Length ?? 0];
            return method.GetParameters().Select(p =>
            {
                var i = MatchArg(p.ParameterType, argTypes, used);
                if (i >= 0) { used[i] = true; return args[i]; }
                try { return Resolve(p.ParameterType); }
                catch (ZenjectException e)
                {
                    throw new ZenjectException($"{e.Message} (parameter '{p.Name}' of {owner}.{method.Name})", e);
                }
            }).ToArray();
        }

        static int MatchArg(Type parameterType, Type[] argTypes, bool[] used)
        {
            for (var i = 0; argTypes != null && i < argTypes.Length; i++)
                if ((used == null || !used[i]) && parameterType.IsAssignableFrom(argTypes[i])) return i;
            return -1;
        }
    }
}
