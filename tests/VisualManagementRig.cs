using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace IXRANEX.Tests
{
    /// <summary>Builds UI objects the way Unity loads a scene (inspector values through JsonUtility before Awake) and destroys them after the test.</summary>
    public abstract class VisualManagementRig : IDisposable
    {
        protected static readonly PointerEventData Pointer = new PointerEventData();
        protected static readonly BaseEventData Event = new BaseEventData();
        private readonly List<GameObject> Roots = new List<GameObject>();

        protected Image Graphic(Transform parent = null)
        {
            Image image = new GameObject("Graphic", typeof(RectTransform)).AddComponent<Image>();
            image.transform.SetParent(parent);
            if (parent == null)
            {
                Roots.Add(image.gameObject);
            }
            return image;
        }

        protected T Load<T>(string json, bool active = true) where T : Component
        {
            GameObject gameObject = new GameObject(typeof(T).Name, typeof(RectTransform));
            Roots.Add(gameObject);
            gameObject.SetActive(false);
            T component = gameObject.AddComponent<T>();
            JsonUtility.FromJsonOverwrite(json, component);
            gameObject.SetActive(active);
            return component;
        }

        protected static string Ref(UnityEngine.Object target) => "{\"instanceID\":" + target.GetInstanceID() + "}";

        protected static string Rgba(Color c) => string.Format(CultureInfo.InvariantCulture, "{{\"r\":{0},\"g\":{1},\"b\":{2},\"a\":{3}}}", c.r, c.g, c.b, c.a);

        protected static string Block(ColorBlock b) => "{\"m_NormalColor\":" + Rgba(b.normalColor) + ",\"m_HighlightedColor\":" + Rgba(b.highlightedColor)
            + ",\"m_PressedColor\":" + Rgba(b.pressedColor) + ",\"m_SelectedColor\":" + Rgba(b.selectedColor) + ",\"m_DisabledColor\":" + Rgba(b.disabledColor)
            + string.Format(CultureInfo.InvariantCulture, ",\"m_ColorMultiplier\":{0},\"m_FadeDuration\":{1}}}", b.colorMultiplier, b.fadeDuration);

        /// <summary>A block whose five state colours differ, times a multiplier of 2.</summary>
        protected static ColorBlock Distinct(float shade) => new ColorBlock
        {
            normalColor = new Color(shade, 0f, 0f, 0.5f),
            highlightedColor = new Color(0f, shade, 0f, 0.5f),
            pressedColor = new Color(0f, 0f, shade, 0.5f),
            selectedColor = new Color(shade, shade, 0f, 0.5f),
            disabledColor = new Color(0f, shade, shade, 0.5f),
            colorMultiplier = 2f,
            fadeDuration = 0.25f
        };

        public void Dispose()
        {
            Roots.ForEach(UnityEngine.Object.DestroyImmediate);
        }
    }
}
