// Stand-in for UnityEngine.GameObject (Unity engine): components, active state, scene membership and lifecycle messages. Plain stand-in, not the product.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        bool ActiveSelf = true;
        internal int SceneHandle;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            SceneHandle = SceneManager.GetActiveScene().handle;
            var transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            Attach(transform);
            foreach (var type in components.Where(t => t != typeof(RectTransform) && t != typeof(Transform)))
            {
                AddComponent(type);
            }
        }

        public Transform transform => (Transform)Components[0];

        public GameObject gameObject => this;

        public bool activeSelf => ActiveSelf;

        public bool activeInHierarchy => ActiveSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public Scene scene => SceneManager.GetSceneByHandle(transform.root.gameObject.SceneHandle);

        void Attach(Component component)
        {
            component.Owner = this;
            Components.Add(component);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(RectTransform) && transform is not RectTransform)
            {
                var rectTransform = new RectTransform();
                rectTransform.Owner = this;
                transform.MoveHierarchyTo(rectTransform);
                transform.MarkDestroyed();
                Components[0] = rectTransform;
                return rectTransform;
            }
            var component = (Component)Activator.CreateInstance(componentType, true);
            SerializationRules.InitializeEmptyFields(component);
            Attach(component);
            foreach (var required in componentType.GetCustomAttributes(typeof(RequireComponent), true).Cast<RequireComponent>())
            {
                if (!Components.Any(required.ComponentType.IsInstanceOfType))
                {
                    AddComponent(required.ComponentType);
                }
            }
            component.Awaken();
            return component;
        }

        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// This is internal in the stub, so only this assembly can call it; Unity's
        /// GameObject.GetComponents&lt;T&gt;() is public.
        /// </summary>
        internal T[] GetComponents<T>() => Components.OfType<T>().ToArray();

        public Component[] GetComponents(Type type) => Components.Where(type.IsInstanceOfType).ToArray();

        /// <summary>
        /// This is internal here, whereas Unity's GetComponentsInChildren&lt;T&gt;(bool) is public.
        /// As in Unity, inactive objects and their children are skipped unless includeInactive is
        /// true.
        /// </summary>
        internal T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            CollectInChildren(found, includeInactive);
            return found.ToArray();
        }

        void CollectInChildren<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            found.AddRange(Components.OfType<T>());
            foreach (var child in transform.Children.ToList())
            {
                child.gameObject.CollectInChildren(found, includeInactive);
            }
        }

        public void SetActive(bool value)
        {
            if (ActiveSelf == value)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            ActiveSelf = value;
            if (wasActive != activeInHierarchy)
            {
                PropagateActiveChange(activeInHierarchy);
            }
        }

        internal void PropagateActiveChange(bool nowActive)
        {
            foreach (var component in Components.ToList())
            {
                if (nowActive)
                {
                    component.Awaken();
                }
                else
                {
                    component.OnHierarchyDeactivated();
                }
            }
            foreach (var child in transform.Children.Where(c => c.gameObject.activeSelf).ToList())
            {
                child.gameObject.PropagateActiveChange(nowActive);
            }
        }

        internal void MoveToScene(int sceneHandle)
        {
            SceneHandle = sceneHandle;
        }

        internal override void DestroyNow()
        {
            if (IsDestroyed)
            {
                return;
            }
            if (transform.parent != null)
            {
                transform.parent.Children.Remove(transform);
            }
            DestroyHierarchy();
        }

        void DestroyHierarchy()
        {
            foreach (var child in transform.Children.ToList())
            {
                child.gameObject.DestroyHierarchy();
            }
            bool wasActive = activeInHierarchy;
            foreach (var component in Components.ToList())
            {
                component.DestroyFromGameObject(wasActive);
            }
            MarkDestroyed();
        }
    }
}
