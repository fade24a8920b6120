// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour (Unity engine): lifecycle messages found by name, enabled state and coroutines. Plain stand-in, not the product.
using System.Collections;
using System.Linq;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject Owner;
        internal bool Awoken;

        public GameObject gameObject => Owner;

        public Transform transform => Owner?.transform;

        public new string name
        {
            get => Owner.name;
            set => Owner.name = value;
        }

        public T GetComponent<T>() => Owner.GetComponent<T>();

        public T[] GetComponents<T>() => Owner.GetComponents<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Owner.GetComponentsInChildren<T>(includeInactive);

        internal virtual void Awaken()
        {
        }

        internal virtual void OnHierarchyDeactivated()
        {
        }

        internal virtual void DestroyFromGameObject(bool wasActive)
        {
            MarkDestroyed();
        }

        internal override void DestroyNow()
        {
            if (this is Transform)
            {
                Debug.LogError("A Transform goes only with its GameObject: destroy the GameObject instead.");
                return;
            }
            Owner.Components.Remove(this);
            DestroyFromGameObject(Owner.activeInHierarchy);
        }

        public override string ToString() => $"{(Owner != null ? Owner.name : string.Empty)} ({GetType().FullName})";
    }

    public class Behaviour : Component
    {
        bool Enabled = true;
        internal bool Enabling;

        public bool enabled
        {
            get => Enabled;
            set
            {
                if (Enabled == value)
                {
                    return;
                }
                Enabled = value;
                if (Awoken && gameObject.activeInHierarchy)
                {
                    if (value)
                    {
                        Enable();
                    }
                    else
                    {
                        Disable();
                    }
                }
            }
        }

        public bool isActiveAndEnabled => Enabled && Enabling && gameObject.activeInHierarchy;

        internal override void Awaken()
        {
            if (IsDestroyed || !gameObject.activeInHierarchy)
            {
                return;
            }
            if (!Awoken)
            {
                Awoken = true;
                Messages.Send(this, "Awake");
                if (IsDestroyed || !gameObject.activeInHierarchy)
                {
                    return;
                }
            }
            if (Enabled && !Enabling)
            {
                Enable();
            }
        }

        void Enable()
        {
            Enabling = true;
            Messages.Send(this, "OnEnable");
            Host.Register(this);
        }

        void Disable()
        {
            Enabling = false;
            (this as MonoBehaviour)?.StopAllCoroutinesOnDeactivate();
            Messages.Send(this, "OnDisable");
        }

        internal override void OnHierarchyDeactivated()
        {
            if (Enabling)
            {
                Disable();
            }
        }

        internal override void DestroyFromGameObject(bool wasActive)
        {
            if (Enabling)
            {
                Disable();
            }
            if (Awoken)
            {
                Messages.Send(this, "OnDestroy");
            }
            MarkDestroyed();
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool Started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogError($"No coroutine started on '{gameObject.name}': the behaviour is not active and enabled.");
                return null;
            }
            return Host.StartCoroutine(this, routine);
        }

        /// <summary>
        /// A name matching no method throws a NullReferenceException here, where Unity instead logs
        /// an error and starts nothing.
        /// </summary>
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var method = GetType().GetMethod(methodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
            return StartCoroutine((IEnumerator)method.Invoke(this, new[] { value }));
        }

        internal void StopAllCoroutinesOnDeactivate()
        {
            if (!gameObject.activeInHierarchy || IsDestroyed)
            {
                Host.StopAllCoroutines(this);
            }
        }
    }
}
