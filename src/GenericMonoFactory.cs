/*
 * Creates MonoBehaviour instances through a Zenject container so their injected dependencies are
 * filled in. Each overload picks a creation path: plain Unity instantiation followed by injection,
 * container prefab instantiation, or adding a component to a new or existing GameObject.
 */
using IXRANEX;
using UnityEngine;
using Zenject;
using System;

namespace IXRANEX
{
    //Creates a factory for any class
    public class GenericMonoFactory : PlaceholderFactory<MonoBehaviour>
    {
        //Reference to the Contanier our factory has been bound to
        readonly DiContainer Container;

        //GenericMonoFactory's constructor Requires Our DI container DiContainer
        public GenericMonoFactory(DiContainer container)
        {
            Container = container;
        }

        public T Create<T>(T prefab, Vector3 position, Quaternion rotation, Transform parent) 
            where T : MonoBehaviour
        {
            // Instantiate places the clone at the given pose and parent before Inject runs on the
            // returned component.
            T instance = UnityEngine.Object.Instantiate<T>(prefab, position, rotation, parent);
            Container.Inject(instance);
            return instance;
        }

        public T Create<T>(T prefab) where T : MonoBehaviour
        {
            // GetComponent returns the T on the root of the instantiated prefab.
            return Container.InstantiatePrefab(prefab).GetComponent<T>();
        }

        public T Create<T>(T prefab, Transform parent) where T : MonoBehaviour
        {
            return Container.InstantiatePrefab(prefab, parent).GetComponent<T>();
        }

        public T Create<T>(Transform parent) where T : MonoBehaviour
        {
            T component = Container.InstantiateComponentOnNewGameObject<T>();
            // The component is created on a new GameObject first and parented afterwards.
            component.gameObject.transform.SetParent(parent);

            return component;
        }

        public T Create<T>(GameObject gameObject) where T : MonoBehaviour
        {
            return Container.InstantiateComponent<T>(gameObject);
        }
    }
}
