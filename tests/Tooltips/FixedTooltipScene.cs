using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Zenject;
using static System.FormattableString;

namespace IXRANEX.Tests
{
    /// <summary>
    /// An 800 x 600 screen with a camera and the UI manager, and a canvas built as a game builds it: the fixed tooltip controller
    /// with its basic view, nestable and content roots and its assets, injected by the container, which also injects the tooltips.
    /// </summary>
    internal sealed class FixedTooltipScene : IDisposable
    {
        public readonly DiContainer Container = new DiContainer();
        public readonly VMFixedTooltipController Controller;
        public readonly RectTransform Canvas;
        public readonly RectTransform NestableRoot;
        public readonly VMFixedTooltipView View;
        private readonly VMFixedTooltipContent ContentPrefab;
        private readonly List<UnityEngine.Object> Owned = new List<UnityEngine.Object>();

        public FixedTooltipScene(bool nesting = false, float canvasScale = 1f)
        {
            Host.SetScreenSize(800, 600);
            var assets = Own(new GameObject("Assets"));
            assets.SetActive(false);
            var nestablePrefab = ViewPrefab<VMNestableTooltipView>(assets.transform);
            ContentPrefab = ContentPrefabOf<VMFixedTooltipContent>(assets.transform, "Text");
            var descriptivePrefab = ContentPrefabOf<VMDescriptiveTooltipContent>(assets.transform, "Text", "AdditionalInfo", "Header", "Description");
            var data = Own(ScriptableObject.CreateInstance<VMFixedTooltipData>());
            Load(data, $"{{'EnableTooltipNesting':{(nesting ? "true" : "false")},'NestableTooltipViewPrefab':{Ref(nestablePrefab)}}}");
            var positionGetter = Own(ScriptableObject.CreateInstance<VMFixedTooltipPositionGetter>());

            var camera = Own(new GameObject("Camera", typeof(Camera), typeof(VMUIManager)));
            camera.transform.position = new Vector3(0, 0, -10);
            Load(camera.GetComponent<VMUIManager>(), $"{{'Camera':{Ref(camera.GetComponent<Camera>())}}}");

            // The host's part: an overlay canvas covers the screen, scaled by its scaler.
            var canvas = Own(new GameObject("Canvas", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(VMFixedTooltipController)));
            Canvas = (RectTransform)canvas.transform;
            Canvas.sizeDelta = new Vector2(800 / canvasScale, 600 / canvasScale);
            Canvas.localScale = new Vector3(canvasScale, canvasScale, 1);
            Canvas.position = new Vector3(400, 300, 0);
            View = UnityEngine.Object.Instantiate(ViewPrefab<VMFixedTooltipView>(assets.transform), Canvas);
            View.gameObject.SetActive(false);
            NestableRoot = Rect("NestableRoot", Canvas, "{}");
            Controller = canvas.GetComponent<VMFixedTooltipController>();
            Load(Controller, $"{{'BasicTooltipView':{Ref(View)},'FixedTooltipPositionGetter':{Ref(positionGetter)},"
                + $"'TooltipContentRoot':{Ref(Rect("ContentRoot", Canvas, "{}"))},'NestableTooltipRoot':{Ref(NestableRoot)}}}");
            Container.Bind<GenericMonoFactory>().AsCached();
            Container.Bind<VMFixedTooltipData>().FromInstance(data);
            Container.Bind<VMDescriptiveTooltipContent>().FromInstance(descriptivePrefab);
            Container.Inject(Controller);
        }

        /// <summary>A UI element with a tooltip: 100 x 40, its anchors at (anchorX, anchorY) of the parent, its pivot anchoredPosition (x, y) away.</summary>
        public T Tooltip<T>(string name, Transform parent, float anchorX, float anchorY, float x, float y, string fields) where T : VMFixedTooltip
        {
            var element = Rect(name, parent, Invariant($"{{'m_AnchorMin':{{'x':{anchorX},'y':{anchorY}}},'m_AnchorMax':{{'x':{anchorX},'y':{anchorY}}},")
                + Invariant($"'m_AnchoredPosition':{{'x':{x},'y':{y}}},'m_SizeDelta':{{'x':100,'y':40}}}}"));
            return Inject(element.gameObject.AddComponent<T>(), fields);
        }

        /// <summary>A world object with a tooltip: no RectTransform.</summary>
        public VMFixedTooltip WorldTooltip(string name, string fields) => Inject(Own(new GameObject(name)).AddComponent<VMFixedTooltip>(), fields);

        private T Inject<T>(T tooltip, string fields) where T : VMFixedTooltip
        {
            Load(tooltip, $"{{'ContentPrefab':{Ref(ContentPrefab)}}}");
            Load(tooltip, "{" + fields + "}");
            Container.Inject(tooltip);
            return tooltip;
        }

        public static void Enter(VMFixedTooltip tooltip)
        {
            tooltip.OnPointerEnter(new PointerEventData());
            Host.PlayFrame();
        }

        public static void At(float x, float y, Component component)
        {
            var position = component.transform.position;
            Assert.True(Vector2.Distance(new Vector2(x, y), position) < 0.01f, Invariant($"expected ({x}, {y}), was {position}"));
        }

        /// <summary>The text of a content's field, or null while the field is hidden.</summary>
        public static string Shown(VMFixedTooltipContent content, string field)
        {
            var text = content.transform.Find(field).GetComponent<TextMeshProUGUI>();
            return text.gameObject.activeSelf ? text.text : null;
        }

        private static T ViewPrefab<T>(Transform assets) where T : VMFixedTooltipView
        {
            var view = new GameObject(typeof(T).Name, typeof(RectTransform), typeof(VerticalLayoutGroup), typeof(ContentSizeFitter), typeof(LayoutElement), typeof(T));
            view.transform.SetParent(assets, false);
            Load(view.GetComponent<ContentSizeFitter>(), "{'m_HorizontalFit':2,'m_VerticalFit':2}");
            Load(view.GetComponent<T>(), $"{{'_LayoutElement':{Ref(view.GetComponent<LayoutElement>())}}}");
            return view.GetComponent<T>();
        }

        private static T ContentPrefabOf<T>(Transform assets, params string[] fields) where T : VMFixedTooltipContent
        {
            var content = new GameObject(typeof(T).Name, typeof(RectTransform), typeof(VerticalLayoutGroup), typeof(T));
            content.transform.SetParent(assets, false);
            var references = fields.Select(field =>
            {
                var text = Rect(field, content.transform, "{}").gameObject.AddComponent<TextMeshProUGUI>();
                Load(text, "{'m_fontSize':20}");
                return $"'{field}':{Ref(text)}";
            });
            Load(content.GetComponent<T>(), "{" + string.Join(",", references) + "}");
            return content.GetComponent<T>();
        }

        private static RectTransform Rect(string name, Transform parent, string json)
        {
            var rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
            rect.SetParent(parent, false);
            Load(rect, json);
            return rect;
        }

        private static void Load(object target, string json) => JsonUtility.FromJsonOverwrite(json.Replace('\'', '"'), target);

        private static string Ref(UnityEngine.Object asset) => $"{{'instanceID':{asset.GetInstanceID()}}}";

        private T Own<T>(T owned) where T : UnityEngine.Object
        {
            Owned.Add(owned);
            return owned;
        }

        public void Dispose()
        {
            VMFixedTooltip.TooltipsEnabled = true;
            Owned.ForEach(UnityEngine.Object.DestroyImmediate);
        }
    }
}
