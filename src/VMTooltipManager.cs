/*
 * Single tooltip panel driven by VMTooltip handles. ShowTooltip stores the handle and viewport
 * corners, then calls Refresh. Refresh rebuilds the rows from pooled text, extra value texts and
 * prefab instances, sizes the scroll view within the width and height caps, and places the panel
 * at the cursor. FadePanel then shows it after a delay. LateUpdate keeps it at the cursor every
 * frame and hides it once the handle is gone. When the content is taller than the cap, a LeanTween
 * auto-scroll runs. The debug text shares the panel and is counted in its size.
 */
using static ExtensionMethods;
using System;
using System.Collections.Generic;
using Zenject;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IXRANEX
{

    [Serializable]
    public class VMTooltipManager : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake, so the last instance to wake wins; VMDebugTooltipHandler writes
        /// through it.
        /// </summary>
        public static VMTooltipManager Instance;

        public TextMeshProUGUI TooltipText;
        [SerializeField]
        private TextMeshProUGUI VMDebugTooltipText;
        public RectTransform PanelRect;
        public RectTransform ScrollViewRect;
        public VerticalLayoutGroup ContentVerticalLayoutGroup;
        public bool TouchSimulation;

        /// <summary>
        /// Built from the TooltipText template in Awake; rows are taken in Refresh and returned at
        /// the next Refresh.
        /// </summary>
        private MBPool<TextMeshProUGUI> TooltipTextsPool;

        /// <summary>
        /// Screen-space corners of the camera viewport, set in ShowTooltip; SetTooltipPosition
        /// flips the panel against them.
        /// </summary>
        private Vector3 LowerLeft;
        private Vector3 UpperRight;

        CanvasScaler CanvasScaler;

        [SerializeField]
        private Scrollbar VerticalScrollbar;

        private VMFadePanel FadePanel;
        [Header("Runtime")]
        public VMTooltip CurrentVMTooltipHandle;
        /// <summary>
        /// Id of the running auto-scroll tween, kept so a new ShowTooltip can cancel it first.
        /// </summary>
        private int ScrollID;

        float MaxTextWidth;
        float MaxTextHeight;
        float ScrollDuration;
        float DisplayDelay;

        /// <summary>
        /// Rows made by the last Refresh; the next Refresh releases them before building new ones.
        /// </summary>
        List <TooltipUIElement> TooltipUIElements = new List<TooltipUIElement>();

        /// <summary>
        /// True when shown for a handle; LateUpdate then hides the panel once that handle is
        /// destroyed, disabled or inactive.
        /// </summary>
        public bool WasTooltipHandle;
        bool Shown;

        [Serializable]
        public class TooltipUIElement
        {
            public TextMeshProUGUI TextMeshPro;
            public TextMeshProUGUI AdditionalTextMeshPro;
            public GameObject Object;
        }

        public bool IsActiveAndVisible()
        {
            // Counts the panel as hidden as soon as fading out begins.
            return this.gameObject.activeInHierarchy && !this.FadePanel.IsDuringHiding();
        }

        public void SetDebugTooltipText(string text, bool active = true)
        {
            if (active)
            {
                VMDebugTooltipText.gameObject.TrySetActive(true);
                // Moved after its siblings so it comes last in its parent's order.
                VMDebugTooltipText.transform.SetAsLastSibling();
                VMDebugTooltipText.text = text;
            }
            else
            {
                VMDebugTooltipText.gameObject.TrySetActive(false);
                // Text is still written when hiding; callers pass "" to clear it.
                VMDebugTooltipText.text = text;
            }
        }

        public void Awake()
        {
            Instance = this;
            // The parent must hold a CanvasScaler; SetTooltipPosition reads its rect size.
            CanvasScaler = this.transform.parent.gameObject.GetComponent<CanvasScaler>();
            FadePanel = this.gameObject.GetComponent<VMFadePanel>();

            // Without AutoScroll the content moves out of the scroll view, which is switched off,
            // and ScrollViewSizeSet does nothing. With it, the scrollbar is made invisible but
            // ScrollAction still drives it.
            if (VMUIManager.Get().VMDefaults.AutoScroll == false)
            {
                ContentVerticalLayoutGroup.transform.SetParent(PanelRect, false);
                ScrollViewRect.gameObject.SetActive(false);
            }
            else
            {
                VerticalScrollbar.GetComponent<CanvasGroup>().alpha = 0;
                ScrollViewRect.gameObject.SetActive(true);
            }

            VMDebugTooltipText.gameObject.SetActive(VMUIManager.Get().VMDefaults.DebugTooltipActive);
            MaxTextWidth = VMUIManager.Get().VMDefaults.MaxTextWidth;
            MaxTextHeight = VMUIManager.Get().VMDefaults.MaxTextHeight;
            ScrollDuration = VMUIManager.Get().VMDefaults.ScrollDuration;
            DisplayDelay = VMUIManager.Get().VMDefaults.DisplayDelay;
            // The template starts at full max width; Refresh narrows it to fit the content.
            TooltipText.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, MaxTextWidth);
            TooltipTextsPool = new MBPool<TextMeshProUGUI>(TooltipText);
            TooltipText.gameObject.TrySetActive(false);
            // The panel starts hidden without a fade.
            FadePanel.ForceHideImmediate();
        }

        public void ResetCurrentTooltip()
        {
            // The implicit Unity bool is false for destroyed handles too.
            if (CurrentVMTooltipHandle == true && CurrentVMTooltipHandle.gameObject.activeInHierarchy == true && CurrentVMTooltipHandle.enabled == true)
            {
                CurrentVMTooltipHandle.ResetTooltip();
            }
            if (VMUIManager.Get().VMDefaults.DebugTooltipActive) SetDebugTooltipText("", false);
        }

        public void SetTooltipPosition()
        {
            float width = CanvasScaler.transform.RectTransform().sizeDelta.x;
            float height = CanvasScaler.transform.RectTransform().sizeDelta.y;

            // Canvas-unit to pixel factors; a 1920x1080 canvas on a 3840x2160 screen gives 2 on
            // both axes.
            float uiScreenScaleX = Screen.width / width;
            float uiScreenScaleY = Screen.height / height;
            // Same condition as the localScale set in ShowTooltip, so the measured size matches
            // the drawn size.
            float uiScale = VMUIManager.Get().GetCamera.aspect < VMUIManager.Get().VMDefaults.ReferenceRatio ? VMUIManager.Get().ScreenAspectScale : 1;

            float CursorXOffset = VMUIManager.Get().VMDefaults.CursorXOffset * uiScreenScaleX * uiScale;
            float CursorYOffset = VMUIManager.Get().VMDefaults.CursorYOffset * uiScreenScaleY * uiScale;

            Vector3 position = Input.mousePosition;

            position.x += CursorXOffset;
            position.y += CursorYOffset;

            // Force position on viewport
            Rect tooltipRect = this.PanelRect.rect;
            tooltipRect.width *= uiScale;
            tooltipRect.height *= uiScale;

            // Flips left when the right edge would pass UpperRight.x and the handle allows default
            // horizontal placement, or always when FixedLeft is set on a non-default handle.
            // Example: mouse x 1800, offset 20, width 300, scale 1, edge 1920; 1820+300 > 1920, so
            // x = 1800-300-20 = 1480.
            if (position.x + (tooltipRect.width * uiScreenScaleX) > UpperRight.x && (!CurrentVMTooltipHandle || CurrentVMTooltipHandle.IsDisplayDefault() || CurrentVMTooltipHandle.IsHorizontalDisplayDefault()) || (CurrentVMTooltipHandle && (CurrentVMTooltipHandle.FixedLeft == true) && !CurrentVMTooltipHandle.IsDisplayDefault()))
            {
                position.x = Input.mousePosition.x - (tooltipRect.width * uiScreenScaleX) - CursorXOffset;
            }
            // The panel extends down from its position; it flips above when it would pass
            // LowerLeft.y, or when FixedTop is set. Example: mouse y 100, offset -20, height 200;
            // 80-200 < 0, so y = 100+20+200 = 320.
            if (position.y - (tooltipRect.height * uiScreenScaleY) < LowerLeft.y && (!CurrentVMTooltipHandle || CurrentVMTooltipHandle.IsDisplayDefault() || CurrentVMTooltipHandle.IsVerticalDisplayDefault()) || (CurrentVMTooltipHandle && (CurrentVMTooltipHandle.FixedTop == true) && !CurrentVMTooltipHandle.IsDisplayDefault()))
            {
                position.y = Input.mousePosition.y - (CursorYOffset) + (tooltipRect.height * uiScreenScaleY);
            }
            this.transform.position = position;
        }

        /// <summary>
        /// Setup data about tooltip
        /// </summary>
        /// <param name="tooltipHandle"></param>
        /// <returns></returns>
        bool Refresh(VMTooltip tooltipHandle)
        {
            //Clear
            foreach (var tooltipUIElement in TooltipUIElements)
            {
                if (tooltipUIElement != null)
                {
                    if (tooltipUIElement.TextMeshPro)
                    {
                        if (tooltipUIElement.AdditionalTextMeshPro)
                        {
                            // Extra value texts are instantiated directly, not pooled, so they are
                            // destroyed rather than returned.
                            GameObject.Destroy(tooltipUIElement.AdditionalTextMeshPro.gameObject);
                        }
                        TooltipTextsPool.ReturnToPool(tooltipUIElement.TextMeshPro);
                    }
                    if (tooltipUIElement.Object) GameObject.Destroy(tooltipUIElement.Object);
                }
            }

            SetDebugTooltipText("", false);
            TooltipUIElements.Clear();

            // Null when there is no handle, in which case no rows are built.
            List<VMTooltip.TooltipElement> finalTooltipElements = tooltipHandle ? tooltipHandle.GetFinalTooltipElements(false) : null;

            if (tooltipHandle && tooltipHandle.TooltipElements != null)
            {
                foreach (var current in finalTooltipElements)
                {
                    if (current != null)
                    {
                        TextMeshProUGUI newInstance = null;
                        TextMeshProUGUI additionalValueInstance = null;

                        GameObject newObjectInstance = null;
                        // A row is created if either text is non-empty, so the main text may be
                        // empty.
                        if (string.IsNullOrEmpty(current.Text) == false || string.IsNullOrEmpty(current.AdditionalValueText) == false)
                        {
                            newInstance = TooltipTextsPool.Get();
                            newInstance.gameObject.SetupUI(TooltipText.transform.parent, TooltipText.name);

                            string textCopy = current.Text;

                            float valueWidth = 0;

                            if (string.IsNullOrEmpty(current.AdditionalValueText) == false)
                            {
                                // Pinned to the row's top-right corner, with pivot and anchors at
                                // one and position zero, so it overlays the row's right edge.
                                additionalValueInstance = GameObject.Instantiate(TooltipTextsPool.GetPrefab().gameObject).GetComponent<TextMeshProUGUI>();
                                additionalValueInstance.gameObject.SetupUI(newInstance.transform, "AdditionalInfo");
                                additionalValueInstance.rectTransform.pivot = Vector2.one;
                                additionalValueInstance.rectTransform.anchorMin = Vector2.one;
                                additionalValueInstance.rectTransform.anchorMax = Vector2.one;
                                additionalValueInstance.rectTransform.anchoredPosition = Vector2.zero;
                                additionalValueInstance.alignment = TextAlignmentOptions.TopRight;

                                additionalValueInstance.SetText(current.AdditionalValueText, true);
                                additionalValueInstance.transform.SetAsLastSibling();
                                additionalValueInstance.gameObject.TrySetActive(true);
                                // 5 units of slack over the preferred width; the main text's right
                                // margin is set later in Refresh.
                                valueWidth = additionalValueInstance.preferredWidth + 5;
                                additionalValueInstance.rectTransform.sizeDelta = new Vector2(valueWidth, additionalValueInstance.rectTransform.sizeDelta.y);

                                textCopy = textCopy + "\t\t";
                            }

                            newInstance.margin = new Vector4(0, 0, 0, 0);
                            newInstance.SetText(textCopy, true);
                            newInstance.transform.SetAsLastSibling();
                            newInstance.gameObject.TrySetActive(true);
                        }

                        if (current.ObjectPrefab != null)
                        {
                            newObjectInstance = GameObject.Instantiate(current.ObjectPrefab);
                            newObjectInstance.SetupUI(TooltipText.transform.parent, current.ObjectPrefab.name);
                            newObjectInstance.transform.SetAsLastSibling();
                            newObjectInstance.gameObject.TrySetActive(true);
                        }

                        // Elements that produced nothing are not recorded, so the returned count
                        // covers visible rows only.
                        if (newInstance || newObjectInstance)
                        {
                            var newTooltipData = new TooltipUIElement();
                            newTooltipData.TextMeshPro = newInstance;
                            newTooltipData.AdditionalTextMeshPro = additionalValueInstance;
                            newTooltipData.Object = newObjectInstance;
                            TooltipUIElements.Add(newTooltipData);
                        }
                    }
                }
            }

            float LayoutGroupsPaddingHorizontal = ContentVerticalLayoutGroup.padding.left + ContentVerticalLayoutGroup.padding.right;

            // Text width without padding, capped by MaxTextWidth. Example: padding 10+10 and
            // preferred 420 give 400, capped to 300; calculatedWidth is then 320.
            float finalWidth = GetPrefferedWidth() - LayoutGroupsPaddingHorizontal;
            float calculatedWidth = MaxTextWidth + LayoutGroupsPaddingHorizontal;

            if (finalWidth > MaxTextWidth) finalWidth = MaxTextWidth;

            // An override of at least 1 replaces the outer cap. With 250 the text width is capped
            // at 230.
            if (CurrentVMTooltipHandle && CurrentVMTooltipHandle.OverrideMaxSize.x >= 1)
            {
                calculatedWidth = CurrentVMTooltipHandle.OverrideMaxSize.x;

                if (finalWidth > calculatedWidth - LayoutGroupsPaddingHorizontal)
                {
                    finalWidth = calculatedWidth - LayoutGroupsPaddingHorizontal;
                }
            }

            if (finalWidth < 1) finalWidth = 1;

            TooltipText.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, finalWidth);
            if (TooltipUIElements != null)
            {
                foreach (var dataClass in TooltipUIElements)
                {
                    if (dataClass.TextMeshPro)
                    {
                        dataClass.TextMeshPro.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, finalWidth);
                        if (dataClass.AdditionalTextMeshPro)
                        {
                            // The right margin reserves room for the overlaid value, at most half
                            // the outer width. A 200-wide value in a 320 panel gets a margin of
                            // 160.
                            float additionalWidth = dataClass.AdditionalTextMeshPro.preferredWidth + 10;
                            if (additionalWidth > calculatedWidth * 0.5f)
                            {
                                additionalWidth = calculatedWidth * 0.5f;
                            }
                            dataClass.TextMeshPro.margin = new Vector4(0, 0, additionalWidth, 0);
                        }
                    }
                }
            }

            // The width is measured again after the margin and width changes; the scroll view
            // takes the smaller of it and the cap.
            if (GetPrefferedWidth() > calculatedWidth)
            {
                ScrollViewSizeSet(new Vector2(calculatedWidth, ScrollViewRect.sizeDelta.y));
            }
            else
            {
                ScrollViewSizeSet(new Vector2(GetPrefferedWidth(), ScrollViewRect.sizeDelta.y));
            }

            // The cap includes vertical padding; IgnoreMaxHeight lets the view grow to the full
            // content height.
            float finalHeight = MaxTextHeight + ContentVerticalLayoutGroup.padding.top + ContentVerticalLayoutGroup.padding.bottom;

            if (CurrentVMTooltipHandle && CurrentVMTooltipHandle.OverrideMaxSize.y >= 1)
            {
                finalHeight = CurrentVMTooltipHandle.OverrideMaxSize.y;
            }

            if ((tooltipHandle == null || tooltipHandle.IgnoreMaxHeight == false) && GetPrefferedHeight() > finalHeight)
            {
                ScrollViewSizeSet(new Vector2(ScrollViewRect.sizeDelta.x, finalHeight));
            }
            else
            {
                ScrollViewSizeSet(new Vector2(ScrollViewRect.sizeDelta.x, GetPrefferedHeight()));
            }

            //Set position

            SetTooltipPosition();

            return TooltipUIElements.Count > 0;
        }

        public void ShowTooltip(VMTooltip handle = null)
        {
            // Shrinks the panel when the camera is narrower than the reference ratio.
            this.transform.localScale = VMUIManager.Get().GetCamera.aspect < VMUIManager.Get().VMDefaults.ReferenceRatio ? VMUIManager.Get().ScreenAspectScaleVector3 : Vector3.one;
            WasTooltipHandle = handle != null;
            CurrentVMTooltipHandle = handle;

            // Without a camera, the previous corners are kept (zero before any show).
            if (VMUIManager.Get().GetCamera)
            {
                LowerLeft = VMUIManager.Get().GetCamera.ViewportToScreenPoint(Vector3.zero);
                UpperRight = VMUIManager.Get().GetCamera.ViewportToScreenPoint(Vector3.one);
            }

            // CurrentVMTooltipHandle must be set before Refresh; GetPrefferedWidth reads it for
            // every row.
            this.Refresh(handle);

            float displayDelay = this.DisplayDelay;

            if (handle && handle.ShowWithoutDelay)
            {
                // Even "without delay" keeps a 0.1 s delay rather than 0.
                displayDelay = 0.1f;
            }

            // A panel still fading out is hidden at once before Show is called.
            if (FadePanel.gameObject.activeSelf && FadePanel.IsDuringHiding())
            {
                FadePanel.ForceHideImmediate();
            }

            FadePanel.Show(true, displayDelay);

            Shown = true;

            if (handle == null || handle.IgnoreMaxHeight == false)
            {
                if (GetPrefferedHeight() > MaxTextHeight)
                {
                    // Starts at 1, the same value the tween starts from; any older tween is
                    // cancelled so two cannot drive the scrollbar.
                    VerticalScrollbar.value = 1;
                    if (LeanTween.isTweening(ScrollID)) LeanTween.cancel(ScrollID);
                    this.ScrollAction();
                }
            }
        }

        public float GetPrefferedWidth()
        {
            float width = 0;

            float finWidth = 0;

            // Rows exist only when a handle was given, so CurrentVMTooltipHandle is non-null
            // inside this loop.
            foreach (var dataClass in TooltipUIElements)
            {
                if (dataClass != null)
                {
                    finWidth = 0;

                    if (dataClass.TextMeshPro)
                    {
                        finWidth += dataClass.TextMeshPro.preferredWidth + 2;
                    }
                    if (dataClass.AdditionalTextMeshPro)
                    {
                        finWidth += dataClass.AdditionalTextMeshPro.preferredWidth + 2;
                    }

                    // A nonzero ExtraWidthForIconInternal takes precedence over ExtraWidthForIcon.
                    if (CurrentVMTooltipHandle.AddExtraWidthForIcon)
                    {
                        if (CurrentVMTooltipHandle.ExtraWidthForIconInternal == 0)
                        {
                            finWidth += CurrentVMTooltipHandle.ExtraWidthForIcon;
                        }
                        else
                        {
                            finWidth += CurrentVMTooltipHandle.ExtraWidthForIconInternal;
                        }
                    }

                    if (finWidth > 0)
                    {
                        // Text rows count by the widest one, with 2 units added per text.
                        width = Mathf.Max(width, finWidth);
                    }

                    if (dataClass.Object)
                    {
                        LayoutRebuilder.ForceRebuildLayoutImmediate(dataClass.Object.transform as RectTransform);
                        // Prefab widths are added to the running total rather than compared; the
                        // layout is rebuilt first so its rect is current.
                        width += Mathf.Max((dataClass.Object.transform as RectTransform).rect.width, (dataClass.Object.transform as RectTransform).sizeDelta.x);
                    }
                }
            }

            // Debug text width counts only with AutoScroll on and text present.
            if (VMUIManager.Get().VMDefaults.DebugTooltipActive && VMUIManager.Get().VMDefaults.AutoScroll && VMDebugTooltipText.text.IsNullOrEmpty() == false)
            {
                float debugTextWidth = VMDebugTooltipText.preferredWidth;
                width = Mathf.Max(width, debugTextWidth);
            }

            width += ContentVerticalLayoutGroup.padding.left + ContentVerticalLayoutGroup.padding.right;

            if (width < 1) width = 1;

            return width;
        }

        public float GetPrefferedHeight()
        {
            float height = 0;

            // Rebuilt first so the preferredHeight values reflect the widths set in Refresh.
            LayoutRebuilder.ForceRebuildLayoutImmediate(ContentVerticalLayoutGroup.transform as RectTransform);

            foreach (var dataClass in TooltipUIElements)
            {
                if (dataClass != null)
                {
                    if (dataClass.TextMeshPro != null)
                    {
                        height += dataClass.TextMeshPro.preferredHeight;
                    }
                    if (dataClass.Object)
                    {
                        height += Mathf.Max((dataClass.Object.transform as RectTransform).rect.height, (dataClass.Object.transform as RectTransform).sizeDelta.y);
                    }
                }
            }

            if (VMUIManager.Get().VMDefaults.DebugTooltipActive && VMUIManager.Get().VMDefaults.AutoScroll)
            {
                height += VMDebugTooltipText.preferredHeight;
            }

            height += ContentVerticalLayoutGroup.padding.top + ContentVerticalLayoutGroup.padding.bottom;

            // Never below 1, even with no rows and no padding.
            if (height < 1) height = 1;

            return height;
        }

        /// <summary>
        /// Fades out, whereas ForceHideImmediate skips the fade; both clear Shown, so LateUpdate
        /// stops repositioning.
        /// </summary>
        public void TryHideTooltip()
        {
            WasTooltipHandle = false;
            Shown = false;

            if (FadePanel != null)
            {
                FadePanel.Hide();
            }
        }

        public void ForceHideImmediate()
        {
            WasTooltipHandle = false;
            Shown = false;
            if (FadePanel != null)
            {
                FadePanel.ForceHideImmediate();
            }
        }

        void LateUpdate() //Need to update position always, if tooltip is shown
        {
            if (Shown)
            {
                if (WasTooltipHandle)
                {
                    // The implicit Unity comparison also treats a destroyed handle as false.
                    if (CurrentVMTooltipHandle == false || !CurrentVMTooltipHandle.enabled || CurrentVMTooltipHandle.gameObject.activeInHierarchy == false)
                    {
                        TryHideTooltip();
                        return;
                    }
                }

                this.SetTooltipPosition();
            }
        }

        private void ScrollAction()
        {
            float height = GetPrefferedHeight();
            // Duration scales with overflow: height 600, MaxTextHeight 200 and ScrollDuration 2
            // give 6 s.
            float coef = height / MaxTextHeight;
            // Runs unscaled, so it also works at timescale 0. It waits 0.5 s, then resets the
            // scrollbar to 1 0.8 s after finishing, and does not repeat.
            ScrollID = LeanTween.value(ScrollViewRect.gameObject, ScrollValueUpdate,
                 1f, 0f, ScrollDuration * coef).setIgnoreTimeScale(true).
                setDelay(0.5f).setOnComplete(() => { LeanTween.delayedCall(0.8f, () => VerticalScrollbar.value = 1).setIgnoreTimeScale(true); }).id;
        }

        public void ScrollValueUpdate(float value)
        {
            VerticalScrollbar.value = value;
        }

        void ScrollViewSizeSet(Vector2 size)
        {
            // With AutoScroll off the scroll view is inactive, so its size is left alone.
            if (VMUIManager.Get().VMDefaults.AutoScroll)
            {
                ScrollViewRect.sizeDelta = size;
            }
        }
    }
}
