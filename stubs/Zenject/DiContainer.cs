// Stand-in for Zenject's DiContainer (Zenject): a small real container with bindings by type and id, cached or transient, constructor and member injection, list injection, queued injection, factories and prefab instantiation. Plain stand-in, not the product.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Zenject
{
    /// <summary>
    /// Zenject's InjectAttribute also takes an Id and can mark properties, but this one has
    /// neither: the stub injects only fields, methods and constructor parameters, and only from
    /// bindings without an id.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Constructor)]
    public class InjectAttribute : Attribute
    {
        public bool Optional { get; set; }
    }

    public interface IInitializable
    {
        void Initialize();
    }

    public class ZenjectException : Exception
    {
        public ZenjectException(string message) : base(message)
        {
        }
    }

    public class InjectContext
    {
        public InjectContext(DiContainer container)
        {
            Container = container;
        }

        public DiContainer Container { get; }
    }

    public class DiContainer
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        internal readonly List<Binding> Bindings = new List<Binding>();
        readonly List<object> InjectQueue = new List<object>();

        public DiContainer()
        {
            Bind<DiContainer>().FromInstance(this);
        }

        public ConcreteIdBinderNonGeneric Bind<TContract>() => Bind(typeof(TContract));

        public ConcreteIdBinderNonGeneric Bind(params Type[] contractTypes)
        {
            var binding = new Binding(contractTypes);
            Bindings.Add(binding);
            return new ConcreteIdBinderNonGeneric(this, binding);
        }

        public ConcreteIdBinderNonGeneric Rebind<TContract>() => Rebind(typeof(TContract));

        public ConcreteIdBinderNonGeneric Rebind(Type contractType)
        {
            Bindings.RemoveAll(b => b.Id == null && b.ContractTypes.Contains(contractType));
            return Bind(contractType);
        }

        public bool Unbind<TContract>() => Bindings.RemoveAll(b => b.Id == null && b.ContractTypes.Contains(typeof(TContract))) > 0;

        public bool UnbindId<TContract>(object id) => Bindings.RemoveAll(b => Equals(b.Id, id) && b.ContractTypes.Contains(typeof(TContract))) > 0;

        public ConcreteIdBinderNonGeneric BindInstance<TContract>(TContract instance) => Bind<TContract>().FromInstance(instance);

        public FactoryFromBinder<TParam1, TParam2, TParam3, TParam4, TValue> BindFactory<TParam1, TParam2, TParam3, TParam4, TValue, TFactory>()
            where TFactory : PlaceholderFactory<TParam1, TParam2, TParam3, TParam4, TValue>
        {
            var binding = new Binding(new[] { typeof(TFactory) }) { ConcreteType = typeof(TFactory), Cached = true };
            Bindings.Add(binding);
            return new FactoryFromBinder<TParam1, TParam2, TParam3, TParam4, TValue>(this, binding);
        }

        public void QueueForInject(object instance) => InjectQueue.Add(instance);

        /// <summary>Injects the queued instances and creates the non-lazy bindings, as the scene context does after installing.</summary>
        public void ResolveRoots()
        {
            var queued = InjectQueue.ToList();
            InjectQueue.Clear();
            queued.ForEach(Inject);
            foreach (var binding in Bindings.Where(b => b.NonLazy).ToList())
            {
                binding.GetInstance(this);
            }
        }

        public TContract Resolve<TContract>() => (TContract)Resolve(typeof(TContract), false);

        object Resolve(Type contractType, bool optional)
        {
            // When several bindings without an id match, the stub quietly takes the last one
            // added. Zenject throws a ZenjectException instead when a single resolve finds more
            // than one match.
            var binding = Bindings.LastOrDefault(b => b.Id == null && b.ContractTypes.Contains(contractType));
            if (binding != null)
            {
                return binding.GetInstance(this);
            }
            if (contractType.IsGenericType && contractType.GetGenericTypeDefinition() == typeof(List<>))
            {
                // A List<T> gets every instance bound to T, as Zenject's list injection does.
                var element = contractType.GetGenericArguments()[0];
                var all = (System.Collections.IList)Activator.CreateInstance(contractType);
                Bindings.Where(b => b.Id == null && b.ContractTypes.Contains(element)).ToList().ForEach(b => all.Add(b.GetInstance(this)));
                if (all.Count > 0 || optional)
                {
                    return all;
                }
            }
            if (optional)
            {
                return null;
            }
            throw new ZenjectException($"Nothing is bound to {contractType.Name}.");
        }

        internal object Instantiate(Type concreteType)
        {
            var constructor = concreteType.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .OrderByDescending(c => c.IsDefined(typeof(InjectAttribute))).ThenBy(c => c.GetParameters().Length).First();
            var instance = constructor.Invoke(constructor.GetParameters().Select(ResolveParameter).ToArray());
            Inject(instance);
            return instance;
        }

        object ResolveParameter(ParameterInfo parameter)
        {
            var attribute = parameter.GetCustomAttribute<InjectAttribute>();
            return Resolve(parameter.ParameterType, attribute?.Optional ?? parameter.HasDefaultValue);
        }

        public void Inject(object injectable)
        {
            var chain = new List<Type>();
            for (var type = injectable.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                chain.Insert(0, type);
            }
            foreach (var type in chain)
            {
                foreach (var field in type.GetFields(Members).Where(f => f.IsDefined(typeof(InjectAttribute))))
                {
                    var attribute = field.GetCustomAttribute<InjectAttribute>();
                    field.SetValue(injectable, Resolve(field.FieldType, attribute.Optional));
                }
            }
            foreach (var type in chain)
            {
                foreach (var method in type.GetMethods(Members).Where(m => m.IsDefined(typeof(InjectAttribute))))
                {
                    method.Invoke(injectable, method.GetParameters().Select(ResolveParameter).ToArray());
                }
            }
        }

        void InjectGameObject(GameObject gameObject)
        {
            foreach (var behaviour in gameObject.GetComponentsInChildren<MonoBehaviour>(true))
            {
                Inject(behaviour);
            }
        }

        public GameObject InstantiatePrefab(UnityEngine.Object prefab) => InstantiatePrefab(prefab, null);

        public GameObject InstantiatePrefab(UnityEngine.Object prefab, Transform parentTransform)
        {
            var original = prefab is Component component ? component.gameObject : (GameObject)prefab;
            return (GameObject)UnityEngine.Object.Instantiate(original, parentTransform, false, InjectGameObject);
        }

        public T InstantiateComponent<T>(GameObject gameObject) where T : Component
        {
            var component = gameObject.AddComponent<T>();
            Inject(component);
            return component;
        }

        public T InstantiateComponentOnNewGameObject<T>() where T : Component => InstantiateComponent<T>(new GameObject(typeof(T).Name));
    }

    internal class Binding
    {
        public readonly Type[] ContractTypes;
        public object Id;
        public Type ConcreteType;
        public Func<DiContainer, object> Method;
        public bool Cached;
        public bool NonLazy;
        object Instance;
        bool HasInstance;

        public Binding(Type[] contractTypes)
        {
            ContractTypes = contractTypes;
        }

        public object GetInstance(DiContainer container)
        {
            if (HasInstance)
            {
                return Instance;
            }
            var instance = Method != null ? Method(container) : container.Instantiate(ConcreteType ?? ContractTypes[0]);
            if (Cached)
            {
                Instance = instance;
                HasInstance = true;
            }
            return instance;
        }
    }

    public class ConcreteIdBinderNonGeneric
    {
        readonly DiContainer Container;
        readonly Binding Binding;

        internal ConcreteIdBinderNonGeneric(DiContainer container, Binding binding)
        {
            Container = container;
            Binding = binding;
        }

        public ConcreteIdBinderNonGeneric To<TConcrete>()
        {
            Binding.ConcreteType = typeof(TConcrete);
            return this;
        }

        public ConcreteIdBinderNonGeneric WithId(object identifier)
        {
            Binding.Id = identifier;
            return this;
        }

        public ConcreteIdBinderNonGeneric FromInstance(object instance)
        {
            Binding.Method = _ => instance;
            return this;
        }

        public ConcreteIdBinderNonGeneric AsCached()
        {
            Binding.Cached = true;
            return this;
        }

        public ConcreteIdBinderNonGeneric NonLazy()
        {
            Binding.NonLazy = true;
            return this;
        }

        public ConcreteIdBinderNonGeneric IfNotBound()
        {
            if (Container.Bindings.Any(b => b != Binding && Equals(b.Id, Binding.Id) && b.ContractTypes.Intersect(Binding.ContractTypes).Any()))
            {
                Container.Bindings.Remove(Binding);
            }
            return this;
        }
    }

    public class FactoryFromBinder<TParam1, TParam2, TParam3, TParam4, TValue>
    {
        readonly DiContainer Container;
        readonly Binding Binding;

        internal FactoryFromBinder(DiContainer container, Binding binding)
        {
            Container = container;
            Binding = binding;
        }

        public void FromMethod(Func<DiContainer, TParam1, TParam2, TParam3, TParam4, TValue> method)
        {
            Binding.Method = container =>
            {
                var factory = (PlaceholderFactory<TParam1, TParam2, TParam3, TParam4, TValue>)container.Instantiate(Binding.ConcreteType);
                factory.Method = (p1, p2, p3, p4) => method(container, p1, p2, p3, p4);
                return factory;
            };
        }
    }
}
