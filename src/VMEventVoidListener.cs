/*
 * Connects a parameterless event asset to an inspector UnityEvent on this object. Zenject's
 * Initialize call marks the component ready and subscribes to the assigned asset; changing Event
 * later unsubscribes from the previous asset first. Cleanup runs on Dispose, on OnDestroy, on
 * quit, or when the scene holding this object unloads.
 */
using System;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Zenject;

namespace IXRANEX
{
    public class VMEventVoidListener : MonoBehaviour, IInitializable, IDisposable
    {
        [SerializeField, HideInInspector]
        protected VMEventVoid VMEvent;
        [SerializeField]
        protected UnityEvent UnityEventResponse;

        private Scene SourceScene;
        private bool IsInitialized;

        public VMEventVoid Event {
            get => VMEvent;
            set {
                if (VMEvent != null && VMEvent != value)
                {
                    UnbindOnEvnet();
                }

                // Comparing with the old value keeps a repeated assignment from subscribing twice.
                if (IsInitialized && value != null && VMEvent != value)
                {
                    value.Event += OnEvent;
                }

                VMEvent = value;
            }
        }

        /// <summary>
        /// Private, but it can still be run from the component's context menu in the inspector.
        /// </summary>
        [ContextMenu("Trigger Responses")]
        private void OnEvent()
        {
            UnityEventResponse.Invoke();
        }

        [Inject]
        public void Initialize()
        {
            IsInitialized = true;
            if (VMEvent != null)
            {
                VMEvent.Event += OnEvent;
            }

            SourceScene = gameObject.scene;
            if (SourceScene != default(Scene))
            {
                SceneManager.sceneUnloaded += OnSceneUnloaded;
                Application.quitting += OnApplicationQuitting;
            }
        }
        
        private void OnSceneUnloaded(Scene scene)
        {
            // Other scenes unloading are ignored; only the scene captured in Initialize triggers
            // cleanup.
            if (scene == SourceScene)
            {
                Dispose();
            }
        }

        private void OnApplicationQuitting()
        {
            Dispose();
        }

        public void Dispose()
        {
            TryClearOnDisposeOrDestroy();
        }

        protected void OnDestroy()
        {
            TryClearOnDisposeOrDestroy();
        }
        
        /// <summary>
        /// Runs from both Dispose and OnDestroy, so it has to tolerate repeats; removing absent
        /// handlers has no effect.
        /// </summary>
        private void TryClearOnDisposeOrDestroy()
        {
            UnbindOnEvnet();
            if (SourceScene != default(Scene))
            {
                SceneManager.sceneUnloaded -= OnSceneUnloaded;
                Application.quitting -= OnApplicationQuitting;
            }
        }
        
        private void UnbindOnEvnet()
        {
            if (VMEvent != null)
            {
                VMEvent.Event -= OnEvent;
            }
        }
    }
}
