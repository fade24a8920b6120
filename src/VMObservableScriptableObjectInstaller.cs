/*
 * Base Zenject installer with helpers that bind instances and queue them for injection. Its
 * CreateScriptableObject overloads create ScriptableObjects, inject them and then raise an event
 * so observers see each injected instance. BindGenericFactory registers VMGenericFactory, so a
 * Create call with a type, a bind flag, a bind type and an id goes to the five-argument
 * CreateScriptableObject. The generic subclass adds nothing.
 */
using UnityEngine;
using Zenject;
using Sirenix.OdinInspector;
using System;

namespace IXRANEX
{
	public class VMObservableScriptableObjectInstaller<T> : VMObservableScriptableObjectInstaller
	{
	}

	public class VMObservableScriptableObjectInstaller : ScriptableObjectInstaller
	{
		/// <summary>
		/// Raised by the DiContainer overload that uses a type parameter only, after injection.
		/// </summary>
		public Action<SerializedScriptableObject> InstanceInjected;
		/// <summary>
		/// Raised by the overloads that take a Type and by CreateSerializableScriptableObject.
		/// </summary>
		public Action<VMSerializableScriptableObject> VMSSOInstanceInjected;
		/// <summary>
		/// Raised by the overload that takes an InjectContext.
		/// </summary>
		public Action<VMScriptableObject> VMSOInstanceInjected;
		public Action<VMRoot> VMSetRoot;

		protected void BindInterfaceToInstance<TInstance, TInterface>(TInstance instance)
			where TInstance : TInterface
		{
			// AsCached makes every resolve of TInterface share this one instance.
			Container.Bind<TInterface>().To<TInstance>().FromInstance(instance).AsCached();
		}
		protected void QueueInstance<TInstance>(TInstance instance)
		{
			// IfNotBound skips binding when the type is already bound, but the instance is still
			// queued for injection.
			Container.BindInstance(instance).IfNotBound();
			Container.QueueForInject(instance);
		}

		protected void QueueInstance<TInstance, TInterface>(TInstance instance) where TInstance : TInterface
		{
			Container.BindInstance(instance).IfNotBound();
			BindInterfaceToInstance<TInstance, TInterface>(instance);
			Container.QueueForInject(instance);
		}

		protected SSOType CreateScriptableObject<SSOType>(DiContainer container)
			where SSOType : SerializedScriptableObject
		{
			SSOType instance = SerializedScriptableObject.CreateInstance<SSOType>();

			container.Inject(instance);
			InstanceInjected?.Invoke(instance);
			return instance;
		}

		protected SSOType CreateScriptableObject<SSOType>(DiContainer container, System.Type type, bool bindInstance)
			where SSOType : VMSerializableScriptableObject
		{
			// The cast throws an InvalidCastException when type does not derive from SSOType.
			SSOType instance = (SSOType)SerializedScriptableObject.CreateInstance(type);
			if (bindInstance)
				container.Rebind(type).FromInstance(instance);
			container.Inject(instance);
			VMSSOInstanceInjected?.Invoke(instance);
			return instance;
		}

		protected SSOType CreateScriptableObject<SSOType>(DiContainer container, System.Type type, bool bindInstance, Type bindTo, object id)
			where SSOType : VMSerializableScriptableObject
		{
			SSOType instance = (SSOType)SerializedScriptableObject.CreateInstance(type);
			if (bindInstance)
			{
				// A null id replaces the bindings of bindTo. Otherwise a non-lazy binding
				// qualified by the id is added next to the others.
				if (id == null)
					container.Rebind(bindTo).FromInstance(instance);
				else
					container.Bind(new Type[]{ bindTo }).WithId(id).FromInstance(instance).NonLazy();
			}

			container.Inject(instance);
			VMSSOInstanceInjected?.Invoke(instance);
			return instance;
		}

		protected SSOType CreateScriptableObject<SSOType>(InjectContext context)
			where SSOType : VMScriptableObject
		{
			SSOType instance = VMScriptableObject.CreateInstance<SSOType>();

			context.Container.Inject(instance);
			VMSOInstanceInjected?.Invoke(instance);
			return instance;
		}

		protected void BindGenericFactory()
		{
			// The four factory arguments map in order to type, bindInstance, bindTo and id.
			Container.BindFactory<
				System.Type, bool, Type, object,
				VMSerializableScriptableObject,
				VMSerializableScriptableObject.VMGenericFactory>().
				FromMethod(CreateScriptableObject<VMSerializableScriptableObject>);
		}

		protected SSOType CreateSerializableScriptableObject<SSOType>(
			DiContainer container, System.Type type, bool bindInstance, System.Type bindTo, object id)
			where SSOType : VMSerializableScriptableObject
		{
			// Binds under the created type itself, as the three-argument CreateScriptableObject
			// does.
			SSOType instance = (SSOType)SerializedScriptableObject.CreateInstance(type);
			if (bindInstance)
				container.Rebind(type).FromInstance(instance);
			container.Inject(instance);
			VMSSOInstanceInjected?.Invoke(instance);
			return instance;
		}
	}


	public class VMRoot : VMSerializableScriptableObject
	{
	}
}
