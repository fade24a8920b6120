/*
 * Runs once at Awake when the debug tooltip flag is on. It scans the scene's GameObjects and
 * collects, per object, the components whose class carries VMDebugInspectable. Each object with at
 * least one such component gets a VMTooltip and a VMDebugTooltipHandler holding those pairs.
 * Objects created after this Awake are not scanned, because Refresh is called from nowhere else.
 */
using static ExtensionMethods;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Zenject;

namespace IXRANEX
{
    public class VMDebugTooltipManager : MonoBehaviour
    {
        public string AssemblyName;

        private Assembly AssemblyToDebug;

        public void Awake()
        {
            if (VMUIManager.Get().VMDefaults.DebugTooltipActive)
            {
                Refresh();
            }
        }

        private void Refresh()
        {
            // FindObjectsOfType returns only active objects, so inactive ones get no debug
            // tooltip.
            GameObject[] result = GameObject.FindObjectsOfType<GameObject>();

            foreach(GameObject resultObject in result)
            {
                PrepareLists(resultObject);
            }
        }

        void PrepareLists(GameObject gObject)
        {
            Component[] components = gObject.GetComponents(typeof(Component));
            List<ObjectTypePair> currentList = new List<ObjectTypePair>();

            bool needAdd = false;

            foreach (Component component in components)
            {
                // The runtime type is paired, so the handler reflects the concrete class.
                Type type = component.GetType();

                if (type.GetCustomAttribute(typeof(VMDebugInspectable)) != null)
                {
                    currentList.Add(new ObjectTypePair(type, component));
                    needAdd = true;
                }
            }

            // Objects without marked components are left untouched.
            if (needAdd)
            {
                AddComponents(gObject, currentList);
            }
        }

        private void AddComponents(GameObject gObject, List<ObjectTypePair> objectTypePairs)
        {
            // Existing components are reused, so repeated calls add no duplicates.
            var tooltipHandle = gObject.GetComponent<VMTooltip>();

            if (tooltipHandle == null)
            {
                tooltipHandle = gObject.AddComponent<VMTooltip>();
            }

            VMDebugTooltipHandler debugTooltip = gObject.GetComponent<VMDebugTooltipHandler>();

            if (debugTooltip == null)
            {
                debugTooltip = gObject.AddComponent<VMDebugTooltipHandler>();
            }

            debugTooltip.Tooltip = tooltipHandle;
            // Replaces any list set earlier on this handler.
            debugTooltip.SetData(objectTypePairs);
        }
    }
}
