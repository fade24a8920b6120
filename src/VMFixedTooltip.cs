/*
 * Pointer-driven UI tooltip trigger. Pointer enter only sets a flag, and LateUpdate turns it into
 * ShowTooltip. ShowTooltip fills the content and asks the shared controller, fetched lazily
 * through VMFixedTooltipController.Get, to place the view; it then picks top or bottom orientation
 * and offsets, and the next Update repeats the offset pass once. Pointer exit and disabling call
 * Hide, which hides this tooltip and re-shows the parent tooltip if there is one. Content and, for
 * nestable tooltips, the view are created once through the controller's factory and kept;
 * non-nestable ones share the controller's basic view.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using IXRANEX;
using Zenject;
using static ExtensionMethods;

namespace IXRANEX
{
    public class VMFixedTooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IFixedTooltip
    {
        [SerializeField]
        VMFixedTooltipContent ContentPrefab;

        [SerializeField]
        RectTransform TargetRectTransform;

        [SerializeField, TextArea]
        protected string Text;

        public ETooltipOrientation Orientation;

        public bool TooltipIsNestable;


        private ETooltipOrientation CorrectedOrientation;

        [Inject]
        private VMFixedTooltipData TooltipData;

        private bool _AllowShow = true;

        /// <summary>
        /// Static, so turning it off blocks ShowTooltip on every instance; AllowShow blocks only
        /// this one.
        /// </summary>
        private static bool _TooltipsEnabled = true;

        public VMFixedTooltipContent GetContentPrefab()
        {
            return ContentPrefab;
        }
        
        protected GenericMonoFactory Factory => Controller.Factory;

        protected VMFixedTooltipView RuntimeTooltip;
        protected VMFixedTooltipContent RuntimeContent;


        /// <summary>
        /// Nesting needs all three: the inspector flag, the injected data, and nesting enabled in
        /// that data.
        /// </summary>
        public bool IsNestable => TooltipIsNestable && TooltipData && TooltipData.EnableTooltipNesting;

        private VMFixedTooltip ParentTooltipInternal;


        public event Action EventBeforeShow;
        public event Action OnShow;
        public event Action OnHide;
        
        public bool IsShown => Shown;

        public bool AllowShow {
            get => _AllowShow;
            set => _AllowShow = value;
        }

        public static bool TooltipsEnabled {
            get => _TooltipsEnabled;
            set => _TooltipsEnabled = value;
        }

        private VMFixedTooltipController RuntimeController;
        /// <summary>
        /// Uses Unity's bool conversion: false when no instance exists or when it was destroyed.
        /// </summary>
        public bool HaveContent => RuntimeContent;

        public VMFixedTooltipContent Content()
        {
            if (!RuntimeContent)
            {
                // Created once and reused; a destroyed instance reads as false here and is
                // recreated.
                RuntimeContent = Factory.Create<VMFixedTooltipContent>(ContentPrefab, Controller.TooltipContentRoot);
            }

            return RuntimeContent;
        }

        public T Content<T>() where T : VMFixedTooltipContent
        {
            return Content().ContentOfType<T>();;

        }

        protected VMFixedTooltipController Controller
        {
            get
            {
                if (!RuntimeController)
                {
                    RuntimeController = VMFixedTooltipController.Get();
                }

                return RuntimeController;
            }
        }

        public bool HaveTooltip => RuntimeTooltip;

        public virtual VMFixedTooltipView Tooltip
        {
            get
            {
                if (!RuntimeTooltip)
                {
                    // Nestable tooltips get their own view instance under the nestable root; all
                    // others reuse the single basic view, so two non-nestable tooltips share it.
                    if (IsNestable)
                    {
                        RuntimeTooltip = Factory.Create<VMNestableTooltipView>(Controller.NestableTooltipView,
                            Controller.NestableTooltipRoot);
                    }
                    else
                    {
                        RuntimeTooltip = Controller.BasicTooltipView;
                    }
                }

                return RuntimeTooltip;
            }
        }


        public VMFixedTooltip ParentTooltip
        {
            get
            {
                // Unless SetAlternativeParentTooltip set one, it falls back to a VMFixedTooltip on
                // the immediate parent only, and repeats the lookup while none is found.
                if (!ParentTooltipInternal && transform.parent)
                {
                    ParentTooltipInternal = transform.parent.GetComponent<VMFixedTooltip>();
                }

                return ParentTooltipInternal;
            }
        }

        protected bool Shown;
        protected bool ToHide;
        protected bool ToShow;
        RectTransform _RectTransform;

        public RectTransform RectTransform
        {
            get
            {
                if (_RectTransform)
                {
                    return _RectTransform;
                }

                _RectTransform = gameObject.GetComponent<RectTransform>();
                return _RectTransform;
            }
        }

        Canvas _Canvas;

        public Canvas Canvas
        {
            get
            {
                if (_Canvas)
                {
                    return _Canvas;
                }

                _Canvas = FindParentCanvas(transform);
                return _Canvas;
            }
        }

        RectTransform _CanvasRectTransform;

        public RectTransform CanvasRectTransform
        {
            get
            {
                if (_CanvasRectTransform)
                {
                    return _CanvasRectTransform;
                }

                _CanvasRectTransform = Canvas.GetComponent<RectTransform>();
                return _CanvasRectTransform;
            }
        }


        private float HorizontalOffset;

        private float VerticalOffset;

        public void SetHorizontalOffset(float horizontalOffset)
        {
            HorizontalOffset = horizontalOffset;
        }

        public float GetHorizontalOffset()
        {
            return HorizontalOffset;
        }

        public void SetVerticalOffset(float verticalOffset)
        {
            VerticalOffset = verticalOffset;
        }

        public float GetVerticalOffset()
        {
            return VerticalOffset;
        }
        

        /// <summary>
        /// Walks up from the given transform to the first Canvas that is a root canvas, skipping
        /// nested canvases; returns null if there is none up to the scene root.
        /// </summary>
        private Canvas FindParentCanvas(Transform targetTransform)
        {
            while (true)
            {
                var canvas = targetTransform.GetComponent<Canvas>();
                if (canvas && canvas.isRootCanvas)
                {
                    return canvas;
                }

                if (!targetTransform.parent)
                {
                    return null;
                }

                targetTransform = targetTransform.parent;
            }
        }


        public void SetAlternativeParentTooltip(VMFixedTooltip parentTooltip)
        {
            // Ignoring self keeps Hide from re-showing the tooltip it has just hidden.
            if (this != parentTooltip)
            {
                ParentTooltipInternal = parentTooltip;
            }
        }

        public virtual void ShowTooltip(GameObject worldObject = null)
        {
            // Order of checks: the global and per-instance switches come first; then a visible
            // cursor tooltip blocks plain shows, and a visible world-object tooltip blocks
            // world-object shows.
            if (!AllowShow || !_TooltipsEnabled)
            {
                return;
            }

            if (worldObject == null && Controller.ShowingCursorTooltip)
            {
                return;
            }

            if (worldObject != null && Controller.ShowingWorldObjectTooltip)
            {
                return;
            }

            // Subscribers run before SetupContent, so they can still change Text or the prefab for
            // this show.
            EventBeforeShow?.Invoke();
            SetupContent();

            RectTransform targetRectTransform = null;
            // TargetRectTransform overrides this object's own RectTransform as the anchor; with
            // neither, the cursor or world-object path below is used.
            if (TargetRectTransform != null)
            {
                targetRectTransform = TargetRectTransform;
            }
            else
            {
                targetRectTransform = GetComponent<RectTransform>();
            }

            if (targetRectTransform)
            {
                // The vertical offset is zeroed before placement; it is computed again below only
                // for orientations other than Top and None.
                SetVerticalOffset(0);
                Controller.ShowTooltip(Tooltip, targetRectTransform);

                // Start from Top if the controller favors it, else from Orientation. That value is
                // kept when Top validates; otherwise Bottom is tried, and if it also fails,
                // Orientation is used. Example: Orientation Left, favor-top off, Top invalid,
                // Bottom valid gives Bottom.
                CorrectedOrientation = Controller.FavorToolitpDisplayOnTop ? ETooltipOrientation.Top : Orientation;
                // Rebuilt now so that the validation below measures the tooltip with its new
                // content.
                LayoutRebuilder.ForceRebuildLayoutImmediate(Tooltip.LayoutElement.transform as RectTransform);
                

                if (!Controller.ValidateTooltipTopOrBottomOrientation(Tooltip, this, ETooltipOrientation.Top))
                {
                    CorrectedOrientation = ETooltipOrientation.Bottom;
                    if (!Controller.ValidateTooltipTopOrBottomOrientation(Tooltip, this, ETooltipOrientation.Bottom))
                    {
                        CorrectedOrientation = Orientation;
                    }
                }

                Controller.CalculateAndSetHorizontalOffset(Tooltip.transform.position, Tooltip.RectTransform, this);

                // Top and None need only the horizontal offset; other orientations also get a
                // vertical one.
                if (CorrectedOrientation != ETooltipOrientation.Top && CorrectedOrientation != ETooltipOrientation.None)
                {
                    Controller.CalculateAndSetVerticalOffset(Tooltip.transform.position, Tooltip.RectTransform, this);

                }

                Controller.SetTooltipOrientation(Tooltip, CorrectedOrientation, this);
                // Flags Update to compute offsets and orientation once more in the next frame.
                MarkedToAssertOrientation = true;
            }
            else
            {
                if (worldObject)
                {
                    Controller.ShowWorldObjectTooltip(worldObject);
                }
                else
                {
                    Controller.ShowCursorTooltip();
                }

                // Cursor and world-object tooltips use Orientation as set, without validation.
                Controller.SetTooltipOrientation(Tooltip, Orientation, this);
            }

            Shown = true;
            OnShow?.Invoke();
        }

        public virtual void HideTooltip(ETooltipType type = ETooltipType.None)
        {
            // A tooltip on a RectTransform hides its own view; otherwise the special tooltip of
            // the given type is hidden.
            if (RectTransform)
            {
                Controller.HideTooltip(Tooltip);
            }
            else
            {
                Controller.HideSpecialTooltip(type);
            }

            Shown = false;
            OnHide?.Invoke();
        }

        /// <summary>
        /// Ensures that cursor and worldobject tooltip are not hided unwantedly becasuse of one object exit the pointer event.
        /// </summary>
        public virtual void TryHideTooltip()
        {
            // In this case Shown is left unchanged and OnHide does not fire.
            if (Controller.ShowingSpecialTooltip())
            {
                return;
            }

            HideTooltip();
        }

        public virtual void SetupContent()
        {
            // The view is emptied first. Handled content keeps text it was given elsewhere;
            // otherwise Text is written in. When no content instance exists, the view is only
            // marked for content removal and nothing is inserted.
            Tooltip.RemoveContent();
            if(ContentPrefab && !Content().Handled)
            {
                Content().SetText(Text);
            }
            
            if (RuntimeContent == null)
            {
                Tooltip.MarkToRemoveContent();
                return;
            }

            Tooltip.InsertContent(RuntimeContent);
        }
    

        public void SetText(string text)
        {
            Text = text;
        }

        public void SetTextInGame()
        {
            Content().SetText(Text);
        }
        
        

        public void SetContentPrefab(VMFixedTooltipContent prefab)
        {
            // Any current instance is hidden. It is destroyed only when a different prefab
            // replaces an existing one, so the next Content() call builds from the new prefab.
            if (RuntimeContent)
            {
                RuntimeContent.gameObject.SetActive(false);
            }

            if (ContentPrefab != prefab)
            {
                if (ContentPrefab && RuntimeContent)
                {
                    DestroyImmediate(RuntimeContent.gameObject);
                    RuntimeContent = null;
                } 

                ContentPrefab = prefab;
            }
            
        }

        public void SetActions(Action onShowAction, Action onHideAction)
        {
            if (onShowAction != null)
            {
                // Removing first keeps a handler from being added twice when SetActions is called
                // again with the same delegate.
                OnShow -= onShowAction;                
                OnShow += onShowAction;
            }
                

            if (onHideAction != null)
            {
                OnHide -= onHideAction;                
                OnHide += onHideAction;
            }
                
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Showing is deferred to LateUpdate; a tooltip that is already shown is not queued
            // again.
            if (!IsShown)
            {
                ToShow = true;
            }
        }

        public void Hide()
        {
            TryHideTooltip();
            // Re-showing the parent restores the outer tooltip when the pointer leaves a nested
            // one.
            if (ParentTooltip)
            {
                ParentTooltip.ShowTooltip();
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            Hide();
        }

        public void OnDisable()
        {
            // Hides only if shown, so disabling an idle trigger does not touch the shared view or
            // the parent.
            if (Shown)
            {
                Hide();
            }
        }

        private void LateUpdate()
        {
            // A pending show clears a pending hide, so the show wins when both are set in one
            // frame.
            if (ToShow)
            {
                ToHide = false;
                ToShow = false;
                ShowTooltip();
            }

            if (ToHide)
            {
                Hide();
                ToHide = false;
            }
        }

        protected bool MarkedToAssertOrientation;

        void Update()
        {
            if (MarkedToAssertOrientation)
            {
                AssertTooltipOrientation();
            }
        }

        void AssertTooltipOrientation()
        {
            MarkedToAssertOrientation = false;
            // Skipped if the tooltip was hidden since the show; it reuses the orientation chosen
            // in ShowTooltip without validating it again.
            if (Shown)
            {
                Controller.CalculateAndSetHorizontalOffset(Tooltip.transform.position, Tooltip.RectTransform, this);
                if (CorrectedOrientation != ETooltipOrientation.Top &&
                    CorrectedOrientation != ETooltipOrientation.None)
                {
                    Controller.CalculateAndSetVerticalOffset(Tooltip.transform.position, Tooltip.RectTransform, this);

                }
                Controller.SetTooltipOrientation(Tooltip, CorrectedOrientation, this);
            }
        }


        public VMFixedTooltip SetTooltipVisibility(bool show)
        {
            AllowShow = show;

            return this;
        }

        public VMFixedTooltip ReplaceText(string oldValue, string newValue)
        {
            // Replaces every occurrence in the inspector text; the change takes effect at the next
            // SetupContent or SetTextInGame.
            Text = Text.Replace(oldValue, newValue);
            return this;
        }
    }
}
