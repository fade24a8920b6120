/*
 * Builds a debug text for a GameObject by reflection and shows it in the shared tooltip when the
 * pointer enters. VMDebugTooltipManager supplies the component/type pairs through SetData. On
 * hover, and only while the debug tooltip flag is on, ShowDebugData writes a header for each
 * pair's type. SetupDebugTooltipData picks that type's fields marked VMDebugInspectField, and
 * TextFromDeepField lists each value's own fields and properties, one level deep. The joined text
 * goes to VMTooltipManager.Instance.SetDebugTooltipText.
 */
using static ExtensionMethods;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

namespace IXRANEX
{
    /// <summary>
    /// Marker for fields; SetupDebugTooltipData expands only fields carrying it.
    /// </summary>
    public class VMDebugInspectField : Attribute { }

    /// <summary>
    /// Marker for component classes; VMDebugTooltipManager adds this handler only to GameObjects
    /// holding such a component.
    /// </summary>
    public class VMDebugInspectable : Attribute { }

    public class VMDebugTooltipHandler : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// SetData replaces this with the caller's list reference.
        /// </summary>
        public List<ObjectTypePair> ObjectTypePairs = new List<ObjectTypePair>();

        public Type NeedLabelView;

        public VMTooltip Tooltip;

        public void SetData(List<ObjectTypePair> pairs)
        {
            ObjectTypePairs = pairs;
        }

        private void OnHover(PointerEventData pointerEventData)
        {
            // The flag is read on every hover, not cached at startup.
            if (VMUIManager.Get().VMDefaults.DebugTooltipActive)
            {
                ShowDebugData();
            }
        }

        void ShowDebugData()
        {
            string debugText = "DEBUG:";

            foreach (ObjectTypePair pair in ObjectTypePairs)
            {
                // A Type formats through ToString, so the header is the type's full name.
                debugText = debugText + Environment.NewLine + Environment.NewLine + string.Format("{0}", pair.GetMyType);

                debugText = debugText + SetupDebugTooltipData(pair);
            }

            VMTooltipManager.Instance.SetDebugTooltipText(debugText);
        }

        public string SetupDebugTooltipData(ObjectTypePair pair)
        {
            Type type = pair.GetMyType;
            // DeclaredOnly leaves out inherited fields; static fields are included and read
            // without an instance.
            BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly;
            FieldInfo[] fields = type.GetFields(flags);

            // Skips compiler-generated auto-property backing fields, unmarked fields and obsolete
            // fields.
            List<FieldInfo> list = fields.Where(a => !a.Name.Contains("k__BackingField") && a.GetCustomAttribute(typeof(VMDebugInspectField)) != null && a.GetCustomAttribute(typeof(ObsoleteAttribute)) == null).ToList();
            
            string debugText = Environment.NewLine;

            foreach (FieldInfo field in list)
            {
                var value = field.GetValue(pair.GetMyObject);

                // A null value is skipped whole, so nothing for that field appears.
                if (value != null)
                {
                    // Uses the declared field type, not the value's runtime type, so only members
                    // declared on that type are listed.
                    debugText += TextFromDeepField(field.FieldType, value);
                }
            }

            return debugText;
        }

        public string TextFromDeepField(Type type, object @object)
        {
            string debugText = "";
            BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly;
            List<FieldInfo> fields = type.GetFields(flags).Where(a => a.GetCustomAttribute(typeof(ObsoleteAttribute)) == null).ToList();
            for(int i = 0; i < fields.Count; i++)
            {
                debugText += Environment.NewLine;
                // Nested values print through their ToString; there is no further recursion.
                debugText += string.Format("{0}:   {1}", fields[i].Name, fields[i].GetValue(@object));
            }

            // Indexers are excluded because GetValue without index arguments cannot read them.
            List<PropertyInfo> properties = type.GetProperties(flags).Where(a => a.GetCustomAttribute(typeof(ObsoleteAttribute)) == null && a.GetIndexParameters().Length == 0).ToList();

            for (int i = 0; i < properties.Count; i++)
            {
                debugText += Environment.NewLine;
                debugText += string.Format("{0}:   {1}", properties[i].Name, properties[i].GetValue(@object));
            }

            return debugText;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            OnHover(eventData);
        }

        /// <summary>
        /// Nothing is cleared here; VMTooltipManager empties the debug text on reset and on
        /// refresh.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData)
        {
        }
    }

    /// <summary>
    /// Couples the Type to reflect over with the instance whose values are read; both are fixed at
    /// construction.
    /// </summary>
    public class ObjectTypePair
    {
        public Type GetMyType { get; private set; } = default;

        public object GetMyObject { get; private set; } = default;

        public ObjectTypePair(Type type, object obj)
        {
            GetMyType = type;
            GetMyObject = obj;
        }
    }
}
