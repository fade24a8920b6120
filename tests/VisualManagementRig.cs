/*
 * Gives every UI test the same colour constants, JSON fragments for object references and
 * target-graphic entries, a check on cross-faded colour, and cleanup of every GameObject it
 * created.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace IXRANEX.Tests
{
    /// <summary>Builds UI objects as Unity loads a scene (inspector values through JsonUtility before Awake); destroys them after the test.</summary>
    public abstract class VisualManagementRig : IDisposable
    {
        protected static readonly PointerEventData Pointer = new PointerEventData();
        protected static readonly BaseEventData Event = new BaseEventData();
        /// <summary>
        /// Each state colour is distinct and at half alpha, so with the multiplier of 2 a match in
        /// Tinted pins down one state. For example, Normal times 2 is (0.5, 0, 0, 1).
        /// </summary>
        protected static readonly Color Normal = new Color(0.25f, 0f, 0f, 0.5f);
        protected static readonly Color Highlighted = new Color(0f, 0.25f, 0f, 0.5f);
        protected static readonly Color Pressed = new Color(0f, 0f, 0.25f, 0.5f);
        protected static readonly Color Selected = new Color(0.25f, 0.25f, 0f, 0.5f);
        protected static readonly Color Disabled = new Color(0f, 0.25f, 0.25f, 0.5f);
        protected static readonly ColorBlock Colors = new ColorBlock
        {
            normalColor = Normal,
            highlightedColor = Highlighted,
            pressedColor = Pressed,
            selectedColor = Selected,
            disabledColor = Disabled,
            colorMultiplier = 2f,
            fadeDuration = 0.25f
        };
        protected static readonly Color IsOn = new Color(0.5f, 0.25f, 0f, 1f);
        protected static readonly Color ForGroup = new Color(0.125f, 0.125f, 0.125f, 1f);
        /// <summary>
        /// Holds every GameObject made by Graphic or Load, and Dispose destroys them all.
        /// </summary>
        private readonly List<GameObject> Roots = new List<GameObject>();

        protected Image Graphic()
        {
            Image image = new GameObject("Graphic", typeof(RectTransform)).AddComponent<Image>();
            Roots.Add(image.gameObject);
            return image;
        }

        protected T Load<T>(string json, bool active = true) where T : Component
        {
            GameObject gameObject = new GameObject(typeof(T).Name, typeof(RectTransform));
            Roots.Add(gameObject);
            // Deactivating before AddComponent holds back Awake and OnEnable until the JSON fields
            // are in place. With active set to false, they wait until the caller activates the
            // object.
            gameObject.SetActive(false);
            T component = gameObject.AddComponent<T>();
            JsonUtility.FromJsonOverwrite(json, component);
            gameObject.SetActive(active);
            return component;
        }

        /// <summary>
        /// JsonUtility writes object references as an instanceID field, so this fragment links
        /// serialized fields to live objects.
        /// </summary>
        protected static string Ref(UnityEngine.Object target) => "{\"instanceID\":" + target.GetInstanceID() + "}";

        protected static string Rgba(Color color) => JsonUtility.ToJson(color);

        /// <summary>
        /// Builds one AdditionalTargetGraphics element with the shared colour block, IsOn and group
        /// colours. The more text is appended after them, so it must start with a comma.
        /// </summary>
        protected static string Entry(Graphic graphic, string more = "") => "{\"Graphic\":" + Ref(graphic) + ",\"Colors\":" + JsonUtility.ToJson(Colors)
            + ",\"IsOnColor\":" + Rgba(IsOn) + ",\"ColorForToggleGroup\":" + Rgba(ForGroup) + more + "}";

        /// <summary>Each graphic's cross-faded colour is the given one times the block's multiplier.</summary>
        protected static void Tinted(Color color, params Graphic[] graphics) => Assert.All(graphics, graphic => Assert.Equal(color * 2f, graphic.CrossFadedColor));

        public void Dispose()
        {
            Roots.ForEach(UnityEngine.Object.DestroyImmediate);
            // Restores the normal time scale so that a changed value cannot carry into the next
            // test.
            Time.timeScale = 1f;
        }
    }
}
