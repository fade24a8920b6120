/*
 * Positions and shows tooltips on a canvas. Cursor and world-object tooltips are "special": Update
 * moves them every frame. Other tooltips are anchored to a parent rect according to an
 * orientation. Get lazily finds the single scene instance and captures the camera's screen
 * corners, which serve as bounds for GetOrientation and for world clamping. Show calls set the
 * Showing flags that gate ShowTooltip, Update and the edge margins; hide calls clear them and
 * raise TooltipHidden.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace IXRANEX
{
    [RequireComponent(typeof(Canvas))]
    public class VMFixedTooltipController : MonoBehaviour
    {
        /// <summary>
        /// Raised at the end of every hide, whether it goes through HideTooltip with a nestable
        /// view or through HideSpecialTooltip.
        /// </summary>
        public event Action TooltipHidden;

        /// <summary>
        /// Serves as the cursor tooltip, and also as the world tooltip when no separate world view
        /// is assigned.
        /// </summary>
        [SerializeField] public VMFixedTooltipView BasicTooltipView;
        [SerializeField] private VMFixedTooltipView _WorldTooltipView;

        /// <summary>
        /// Built at injection time from the data's prefab rather than assigned in the Inspector.
        /// </summary>
        [HideInInspector] public VMNestableTooltipView NestableTooltipView;

        [Inject] public GenericMonoFactory Factory;
        [Inject] private VMFixedTooltipData TooltipData;
        /// <summary>
        /// Gap in canvas units between a tooltip and its anchor or the screen edge;
        /// GetTooltipOffset applies the full value at a pivot of 0 or 1 and none at 0.5.
        /// </summary>
        public int TooltipOffset = 10;
        [Tooltip("This option determines if the top and bottom orientation settings should be ignored and checking if tooltip fits into the screen space should always check the top border of tooltip parent.")]
        public bool FavorToolitpDisplayOnTop = true;
        /// <summary>
        /// When set, world-object tooltips are clamped so their whole rect stays within the
        /// camera's screen corners.
        /// </summary>
        public bool KeepWorldTooltipOnScreen = true;
        [SerializeField] private VMFixedTooltipPositionGetter FixedTooltipPositionGetter;
        /// <summary>
        /// Object the world tooltip follows; when it is null, the position getter falls back to the
        /// cursor position.
        /// </summary>
        private GameObject TooltipTargetObject;
        public RectTransform TooltipContentRoot;

        /// <summary>
        /// With no dedicated world view, world and cursor tooltips share the basic view.
        /// </summary>
        public VMFixedTooltipView WorldTooltipView => _WorldTooltipView ? _WorldTooltipView : BasicTooltipView;

        /// <summary>
        /// Picks the nestable view only when nesting is enabled in the injected data.
        /// </summary>
        private VMFixedTooltipView TooltipView
        {
            get
            {
                if (!TooltipData.EnableTooltipNesting)
                {
                    return BasicTooltipView;
                }

                return NestableTooltipView;
            }
        }

        public RectTransform NestableTooltipRoot;

        /// <summary>
        /// Cached scene instance; cleared by Init and refilled lazily by Get.
        /// </summary>
        private static VMFixedTooltipController Instance;
        private Camera Camera;
        public bool ShowingCursorTooltip { get; private set; }
        public bool ShowingWorldObjectTooltip { get; private set; }
        private Canvas _Canvas;
        /// <summary>
        /// Looks up the required Canvas once and caches it.
        /// </summary>
        private Canvas Canvas
        {
            get
            {
                if (_Canvas)
                {
                    return _Canvas;
                }

                _Canvas = gameObject.GetComponent<Canvas>();

                return _Canvas;
            }
        }

        /// <summary>
        /// Screen-pixel corners of the camera viewport, captured once in Get and used as screen
        /// bounds by GetOrientation and by world clamping.
        /// </summary>
        private Vector2 UpperRight;
        private Vector2 LowerLeft;

        /// <summary>
        /// Zenject calls this after filling the injected fields, so Factory and TooltipData are
        /// available here; the nestable view is created under NestableTooltipRoot and kept inactive
        /// until shown.
        /// </summary>
        [Inject]
        private void Initialize()
        {
            NestableTooltipView = Factory.Create<VMNestableTooltipView>(TooltipData.NestableTooltipViewPrefab, NestableTooltipRoot);
            NestableTooltipView.gameObject.SetActive(false);
        }

        /// <summary>
        /// Runs before the first scene loads, so a stale Instance from an earlier play session is
        /// not reused when domain reload is skipped; LeanTween state is reset at the same point.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void Init()
        {
            Instance = null;
            LeanTween.reset();
        }

        /// <summary>
        /// The camera and corners are read only when the instance is first found. Example: a camera
        /// covering a 1920x1080 screen gives LowerLeft (0,0) and UpperRight (1920,1080).
        /// </summary>
        public static VMFixedTooltipController Get()
        {
            if (Instance == null)
            {
                Instance = FindObjectOfType<VMFixedTooltipController>();
                Instance.Camera = VMUIManager.Get().GetCamera;
                Instance.LowerLeft = Instance.Camera.ViewportToScreenPoint(Vector3.zero);
                Instance.UpperRight = Instance.Camera.ViewportToScreenPoint(Vector3.one);
            }

            return Instance;
        }

        private void SetTooltipTarget(GameObject @object)
        {
            TooltipTargetObject = @object;
        }

        /// <summary>
        /// Special tooltips follow their target or the cursor every frame; ordinary tooltips move
        /// only when an orientation is applied.
        /// </summary>
        private void Update()
        {
            if (ShowingSpecialTooltip())
            {
                UpdateTooltipPosition();
            }
        }

        /// <summary>
        /// Ordinary tooltips are suppressed while a cursor or world tooltip is up.
        /// </summary>
        public void ShowTooltip(VMFixedTooltipView tooltip, RectTransform parent)
        {
            if (ShowingSpecialTooltip())
            {
                return;
            }

            tooltip.Show(parent);
        }

        /// <summary>
        /// Does nothing if the cursor tooltip is already up or special tooltips are blocked; the
        /// view is parented to this controller's own rect.
        /// </summary>
        public void ShowCursorTooltip()
        {
            if(!ShowingCursorTooltip && !SpecialTooltipsBlocked)
            {
                BasicTooltipView.Show(GetComponent<RectTransform>());
                ShowingCursorTooltip = true;
            }
        }

        /// <summary>
        /// The target is stored before showing so the next Update can place the tooltip on it.
        /// </summary>
        public void ShowWorldObjectTooltip(GameObject @object)
        {
            if(!ShowingWorldObjectTooltip && !SpecialTooltipsBlocked)
            {
                SetTooltipTarget(@object);
                WorldTooltipView.Show(GetComponent<RectTransform>());
                ShowingWorldObjectTooltip = true;
            }
        }

        /// <summary>
        /// Any non-nestable view ends in HideSpecialTooltip with no type, which hides the cursor
        /// (basic) view whichever view was passed.
        /// </summary>
        public void HideTooltip(VMFixedTooltipView tooltip)
        {
            if (tooltip is not VMNestableTooltipView)
            {
                HideSpecialTooltip();
                return;
            }

            // Only nestable views reach this point, so NestableTooltipRoot is the parent used.
            var parent = tooltip is VMNestableTooltipView ? NestableTooltipRoot : GetComponent<RectTransform>();

            tooltip.Hide(parent);

            TooltipHidden?.Invoke();
        }

        /// <summary>
        /// Only ETooltipType.World hides the world view and clears its target; every other value,
        /// including the default None, hides the cursor view.
        /// </summary>
        public void HideSpecialTooltip(ETooltipType type = ETooltipType.None)
        {
            if (type == ETooltipType.World)
            {
                SetTooltipTarget(null);
                WorldTooltipView.Hide(GetComponent<RectTransform>());
                ShowingWorldObjectTooltip = false;
            }
            else
            {
                BasicTooltipView.Hide(GetComponent<RectTransform>());
                ShowingCursorTooltip = false;
            }

            TooltipHidden?.Invoke();
        }

        /// <summary>
        /// The pivot is the tooltip corner that faces its parent. For example, TopLeft uses pivot
        /// (1,0), so the tooltip's bottom-right corner meets the parent's top-left corner.
        /// </summary>
        public void SetTooltipOrientation(VMFixedTooltipView tooltipView, ETooltipOrientation orientation, IFixedTooltip tooltip)
        {
            switch (orientation)
            {
                case ETooltipOrientation.TopLeft:
                    CalculatePosition(tooltipView.RectTransform, 1, 0, tooltip);
                    break;
                case ETooltipOrientation.Top:
                    CalculatePosition(tooltipView.RectTransform, 0.5f, 0, tooltip);
                    break;
                case ETooltipOrientation.TopRight:
                    CalculatePosition(tooltipView.RectTransform, 0, 0, tooltip);
                    break;
                case ETooltipOrientation.Right:
                    CalculatePosition(tooltipView.RectTransform, 0, 0.5f, tooltip);
                    break;
                case ETooltipOrientation.BottomRight:
                    CalculatePosition(tooltipView.RectTransform, 0, 1, tooltip);
                    break;
                case ETooltipOrientation.Bottom:
                    CalculatePosition(tooltipView.RectTransform, 0.5f, 1, tooltip);
                    break;
                case ETooltipOrientation.BottomLeft:
                    CalculatePosition(tooltipView.RectTransform, 1, 1, tooltip);
                    break;
                case ETooltipOrientation.Left:
                    CalculatePosition(tooltipView.RectTransform, 1, 0.5f, tooltip);
                    break;
            }
        }

        /// <summary>
        /// Uses the same pivot for each orientation as SetTooltipOrientation, but places the
        /// tooltip at a screen point instead of anchoring it to a parent; used for the cursor
        /// tooltip.
        /// </summary>
        public void SetTooltipOrientationForCursor(Vector3 targetPosition, VMFixedTooltipView tooltipView, ETooltipOrientation orientation)
        {
            switch (orientation)
            {
                case ETooltipOrientation.TopLeft:
                    CalculatePosition(targetPosition, tooltipView.RectTransform, 1, 0);
                    break;
                case ETooltipOrientation.Top:
                    CalculatePosition(targetPosition, tooltipView.RectTransform, 0.5f, 0);
                    break;
                case ETooltipOrientation.TopRight:
                    CalculatePosition(targetPosition, tooltipView.RectTransform, 0f, 0);
                    break;
                case ETooltipOrientation.Right:
                    CalculatePosition(targetPosition, tooltipView.RectTransform, 0, 0.5f);
                    break;
                case ETooltipOrientation.BottomRight:
                    CalculatePosition(targetPosition, tooltipView.RectTransform, 0, 1);
                    break;
                case ETooltipOrientation.Bottom:
                    CalculatePosition(targetPosition, tooltipView.RectTransform, 0.5f, 1);
                    break;
                case ETooltipOrientation.BottomLeft:
                    CalculatePosition(targetPosition, tooltipView.RectTransform, 1, 1);
                    break;
                case ETooltipOrientation.Left:
                    CalculatePosition(targetPosition, tooltipView.RectTransform, 1, 0.5f);
                    break;
            }
        }

        /// <summary>
        /// The pivot is centred first, so clamping keeps half the rect on each side. The final
        /// offset at pivot 0.5 is zero, so the tooltip stays centred on the clamped point.
        /// </summary>
        public void SetTooltipPoaitionForWorldObject(Vector3 targetPosition, RectTransform tooltipRect)
        {
            targetPosition.z = 0;

            tooltipRect.pivot = new Vector2(0.5f, 0.5f);

            if (KeepWorldTooltipOnScreen)
            {
                // Example: a 200-high rect on a screen from 0 to 1080 keeps y within [100, 980].
                targetPosition.y = Mathf.Clamp(targetPosition.y, LowerLeft.y + tooltipRect.rect.height * tooltipRect.pivot.y,
                    UpperRight.y - tooltipRect.rect.height * (1 - tooltipRect.pivot.y));

                targetPosition.x = Mathf.Clamp(targetPosition.x, LowerLeft.x + tooltipRect.rect.width * tooltipRect.pivot.x,
                    UpperRight.x - tooltipRect.rect.width * (1 - tooltipRect.pivot.x));
            }

            tooltipRect.position = new Vector2(targetPosition.x + GetTooltipOffset(0.5f),
                targetPosition.y + GetTooltipOffset(0.5f));
        }

        /// <summary>
        /// The anchor mirrors the pivot on the parent, so the chosen tooltip corner meets the
        /// opposite parent corner.
        /// </summary>
        private void CalculatePosition(RectTransform rectTransform, float pivotX, float pivotY, IFixedTooltip tooltip = null)
        {
            rectTransform.pivot = new Vector2(pivotX, pivotY);
            rectTransform.anchorMax = new Vector2(Mathf.Abs(1 - pivotX), Mathf.Abs(1 - pivotY));
            rectTransform.anchorMin = new Vector2(Mathf.Abs(1 - pivotX), Mathf.Abs(1 - pivotY));
            // Example: Bottom uses pivot (0.5,1), giving anchor (0.5,0), x offset 0 and y offset
            // -TooltipOffset, each plus the tooltip's own offset.
            rectTransform.anchoredPosition = new Vector2(GetTooltipOffset(pivotX, tooltip), GetTooltipVerticalOffset(pivotY, tooltip));
        }

        private void CalculatePosition(Vector3 targetPosition, RectTransform rectTransform, float pivotX, float pivotY)
        {
            targetPosition.z = 0;

            rectTransform.pivot = new Vector2(pivotX, pivotY);

            // The pivot corner lands on the point and then moves TooltipOffset away from it. With
            // the Left orientation (pivot 1,0.5) and TooltipOffset 10, the tooltip's right edge
            // sits 10 units left of the cursor.
            rectTransform.position = new Vector2(targetPosition.x + GetTooltipOffset(pivotX), targetPosition.y + GetTooltipVerticalOffset(pivotY));
        }

        /// <summary>
        /// Maps pivot 0 to +TooltipOffset, 0.5 to 0 and 1 to -TooltipOffset, then adds the
        /// tooltip's own horizontal offset when a tooltip is given.
        /// </summary>
        private float GetTooltipOffset(float pivot, IFixedTooltip tooltip = null)
        {
            var ownOffset = 0f;

            if (tooltip != null)
            {
                ownOffset = tooltip.GetHorizontalOffset();
            }

            pivot -= 0.5f;

            return -2 * TooltipOffset * pivot + ownOffset;
        }

        /// <summary>
        /// Same mapping on y: pivot 0 moves the tooltip up by TooltipOffset and pivot 1 moves it
        /// down.
        /// </summary>
        private float GetTooltipVerticalOffset(float pivot, IFixedTooltip tooltip = null)
        {
            var ownOffset = 0f;

            if (tooltip != null)
            {
                ownOffset = tooltip.GetVerticalOffset();
            }

            pivot -= 0.5f;

            return -2 * TooltipOffset * pivot + ownOffset;
        }

        /// <summary>
        /// The world tooltip is placed before the cursor tooltip. The cursor tooltip picks its
        /// orientation again each frame, starting from Left, so it flips when it nears a screen
        /// edge.
        /// </summary>
        private void UpdateTooltipPosition()
        {
            Vector3 screenPoint;

            if(FixedTooltipPositionGetter == null)
            {
                screenPoint = Vector3.zero;
                Debug.LogError("FixedTooltipPositionGetter is null! Please assign a proper object in Inspector.");
            }

            if (ShowingWorldObjectTooltip)
            {
                screenPoint = FixedTooltipPositionGetter.GetFixedTooltipPosition(TooltipTargetObject, Camera);
                SetTooltipPoaitionForWorldObject(screenPoint, WorldTooltipView.RectTransform);
            }

            if (ShowingCursorTooltip)
            {
                screenPoint = FixedTooltipPositionGetter.GetDefaultTooltipPosition();

                SetTooltipOrientationForCursor(screenPoint, BasicTooltipView, GetOrientation(screenPoint, BasicTooltipView.RectTransform.rect, ETooltipOrientation.Left));
            }
        }

        /// <summary>
        /// Edges are tested in the order top, bottom, right, left, and the first overflow decides.
        /// TooltipOffset counts as a margin only while a special tooltip is up.
        /// </summary>
        public ETooltipOrientation GetOrientation(Vector3 targetPosition, Rect tooltipRect, ETooltipOrientation defaultOrientation)
        {
            var advancedTooltipOffset = ShowingSpecialTooltip() ? TooltipOffset : 0;
            // True only for ordinary tooltips whose default is Top, Bottom or Right; in that case
            // corner results are replaced by a plain side.
            var blockVerticalLocation = !ShowingSpecialTooltip() && (defaultOrientation == ETooltipOrientation.Bottom || defaultOrientation == ETooltipOrientation.Top || defaultOrientation == ETooltipOrientation.Right);

            if (targetPosition.y + tooltipRect.height + advancedTooltipOffset > UpperRight.y)
            {
                if (targetPosition.x + tooltipRect.width + advancedTooltipOffset > UpperRight.x)
                {
                    if (!blockVerticalLocation)
                    {
                        return ETooltipOrientation.BottomLeft;
                    }

                    return ETooltipOrientation.Bottom;
                }

                if (!blockVerticalLocation)
                {
                    return ETooltipOrientation.BottomRight;
                }

                return ETooltipOrientation.Bottom;
            }

            if (targetPosition.y - tooltipRect.height - advancedTooltipOffset < LowerLeft.y)
            {
                if (targetPosition.x + tooltipRect.width + advancedTooltipOffset > UpperRight.x)
                {
                    if (!blockVerticalLocation)
                    {
                        return ETooltipOrientation.TopLeft;
                    }

                    return ETooltipOrientation.Top;
                }

                if (!blockVerticalLocation)
                {
                    return ETooltipOrientation.TopRight;
                }

                return ETooltipOrientation.Top;
            }

            // Example: a 300x100 cursor tooltip at (1900,500) on a 1920x1080 screen with a margin
            // of 10. Top (610) and bottom (390) both fit, but the right edge at 2210 overflows, so
            // BottomLeft is returned.
            if (targetPosition.x + tooltipRect.width + advancedTooltipOffset > UpperRight.x)
            {
                if (targetPosition.y + tooltipRect.height + advancedTooltipOffset > UpperRight.y)
                {
                    if (!blockVerticalLocation)
                    {
                        return ETooltipOrientation.TopLeft;
                    }

                    return ETooltipOrientation.Left;
                }

                if (!blockVerticalLocation)
                {
                    return ETooltipOrientation.BottomLeft;
                }

                return ETooltipOrientation.Left;
            }

            if (targetPosition.x - tooltipRect.width - advancedTooltipOffset < LowerLeft.x)
            {
                if (targetPosition.y - tooltipRect.height - advancedTooltipOffset < LowerLeft.y)
                {
                    if (!blockVerticalLocation)
                    {
                        return ETooltipOrientation.TopRight;
                    }

                    return ETooltipOrientation.Right;
                }

                if (!blockVerticalLocation)
                {
                    return ETooltipOrientation.BottomRight;
                }

                return ETooltipOrientation.Right;
            }

            return defaultOrientation;
        }
        /// <summary>
        /// Set by ToggleBlockSpecialTooltips; it only stops new cursor or world tooltips from
        /// showing, and ones already visible stay.
        /// </summary>
        private bool SpecialTooltipsBlocked;

        /// <summary>
        /// Borders are measured around targetPosition in canvas-scaled units, with the current
        /// offset removed. The new offset pulls the tooltip back inside [margin, width - margin]
        /// and is divided by the canvas scale to return to canvas units; it is 0 when the tooltip
        /// fits.
        /// </summary>
        public void CalculateAndSetHorizontalOffset(Vector3 targetPosition, RectTransform tooltipRectTransform, IFixedTooltip tooltip)
        {
            Vector2 pivot = tooltipRectTransform.pivot;
            var tooltipScale = tooltipRectTransform.localScale;
            var canvasTransformScale = tooltip.CanvasRectTransform.localScale;

            var usableScreenSpace = tooltip.CanvasRectTransform.rect.width * canvasTransformScale.x;
            var rawTooltipHorizontalSize = tooltipRectTransform.sizeDelta.x * tooltipScale.x * canvasTransformScale.x;
            var advancedTooltipOffset = TooltipOffset * tooltipScale.x * canvasTransformScale.x;

            var usedOffset = tooltip.GetHorizontalOffset();

            var rightTooltipBorderPosition = targetPosition.x + (rawTooltipHorizontalSize) * Mathf.Abs(1 - pivot.x);
            var leftTooltipBorderPosition = targetPosition.x - rawTooltipHorizontalSize * pivot.x;

            var rightScaledBorderPosition = rightTooltipBorderPosition - usedOffset * tooltipScale.x * canvasTransformScale.x;
            var leftScaledBorderPosition = leftTooltipBorderPosition - usedOffset * tooltipScale.x * canvasTransformScale.x;

            // Example: width 1920, scales 1, size 400, pivot x 0, target x 1700, margin 10,
            // current offset 0. The right border at 2100 exceeds 1910, so the offset becomes -190.
            if (rightScaledBorderPosition > usableScreenSpace - advancedTooltipOffset)
            {
                usedOffset = (usableScreenSpace - advancedTooltipOffset - rightScaledBorderPosition) / canvasTransformScale.x;
            }
            else if (leftScaledBorderPosition < 0f + advancedTooltipOffset)
            {
                usedOffset = (advancedTooltipOffset - leftScaledBorderPosition) / canvasTransformScale.x;
            }
            else
            {
                usedOffset = 0;
            }

            tooltip.SetHorizontalOffset(usedOffset);
        }

        /// <summary>
        /// Same clamp as the horizontal version, applied along the canvas height, with the result
        /// stored through SetVerticalOffset.
        /// </summary>
        public void CalculateAndSetVerticalOffset(Vector3 targetPosition, RectTransform tooltipRectTransform, IFixedTooltip tooltip)
        {
            Vector2 pivot = tooltipRectTransform.pivot;
            var tooltipScale = tooltipRectTransform.localScale;
            var canvasTransformScale = tooltip.CanvasRectTransform.localScale;

            var usableScreenSpace = tooltip.CanvasRectTransform.rect.height * canvasTransformScale.y;
            var rawTooltipVerticalSize = tooltipRectTransform.sizeDelta.y * tooltipScale.y * canvasTransformScale.y;
            var advancedTooltipOffset = TooltipOffset * tooltipScale.y * canvasTransformScale.y;

            var usedOffset = tooltip.GetVerticalOffset();

            var topTooltipBorderPosition = targetPosition.y + (rawTooltipVerticalSize) * Mathf.Abs(1 - pivot.y);
            var bottomTooltipBorderPosition = targetPosition.y - rawTooltipVerticalSize * pivot.y;

            var topScaledBorderPosition = topTooltipBorderPosition - usedOffset * tooltipScale.x * canvasTransformScale.x;
            var bottomScaledBorderPosition = bottomTooltipBorderPosition - usedOffset * tooltipScale.x * canvasTransformScale.x;

            if (topScaledBorderPosition > usableScreenSpace - advancedTooltipOffset)
            {
                usedOffset = (usableScreenSpace - advancedTooltipOffset - topScaledBorderPosition) / canvasTransformScale.y;
            }
            else if (bottomScaledBorderPosition < 0f + advancedTooltipOffset)
            {
                usedOffset = (advancedTooltipOffset - bottomScaledBorderPosition) / canvasTransformScale.y;
            }
            else
            {
                usedOffset = 0;
            }

            tooltip.SetVerticalOffset(usedOffset);
        }

        /// <summary>
        /// Applies the orientation for real and forces a layout rebuild, so the view's position
        /// reflects its current size before the test. The orientation stays applied whatever the
        /// result. Only Top or Bottom can pass; any other orientation returns false.
        /// </summary>
        public bool ValidateTooltipTopOrBottomOrientation(VMFixedTooltipView tooltipView, IFixedTooltip tooltip, ETooltipOrientation orientationToValidate)
        {
            var tooltipScale = tooltipView.RectTransform.localScale;
            var canvasTransformScale = tooltip.CanvasRectTransform.localScale;

            var usableScreenSpace = tooltip.CanvasRectTransform.rect.height * canvasTransformScale.y;
            var rawTooltipVerticalSize = tooltipView.RectTransform.sizeDelta.y * tooltipScale.y * canvasTransformScale.y;
            var advancedTooltipOffset = TooltipOffset * tooltipScale.y * canvasTransformScale.y;

            SetTooltipOrientation(tooltipView, orientationToValidate, tooltip);

            LayoutRebuilder.ForceRebuildLayoutImmediate(tooltipView.LayoutElement.transform as RectTransform);

            var tooltipPosition = tooltipView.transform.position;

            if (orientationToValidate == ETooltipOrientation.Top)
            {
                // The tooltip fits when its top edge plus the margin stays below the canvas
                // height.
                return tooltipPosition.y + rawTooltipVerticalSize + advancedTooltipOffset < usableScreenSpace;
            }

            if (orientationToValidate == ETooltipOrientation.Bottom)
            {
                return tooltipPosition.y - rawTooltipVerticalSize - advancedTooltipOffset > 0f;
            }

            return false;
        }

        /// <summary>
        /// Prefers Top whenever the tooltip plus the margin fits under the canvas height, and
        /// otherwise returns Bottom. The two tests are complementary, so defaultOrientation is
        /// reached only when a compared value is NaN.
        /// </summary>
        public ETooltipOrientation GetOrientation(Vector3 targetPosition, RectTransform tooltipRectTransform, IFixedTooltip tooltip,
            ETooltipOrientation defaultOrientation)
        {
            var tooltipScale = tooltipRectTransform.localScale;
            var canvasTransformScale = tooltip.CanvasRectTransform.localScale;

            var usableScreenSpace = tooltip.CanvasRectTransform.rect.height * canvasTransformScale.y;
            var rawTooltipVerticalSize = tooltipRectTransform.sizeDelta.y * tooltipScale.y * canvasTransformScale.y;
            var advancedTooltipOffset = TooltipOffset * tooltipScale.y * canvasTransformScale.y;

            if (targetPosition.y + rawTooltipVerticalSize + advancedTooltipOffset < usableScreenSpace)
            {
                return ETooltipOrientation.Top;
            }

            if (targetPosition.y + rawTooltipVerticalSize + advancedTooltipOffset >= usableScreenSpace)
            {
                return ETooltipOrientation.Bottom;
            }

            return defaultOrientation;
        }

        /// <summary>
        /// True while either a cursor or a world tooltip is up; it gates ShowTooltip, Update and
        /// the margin in GetOrientation.
        /// </summary>
        public bool ShowingSpecialTooltip()
        {
            return ShowingCursorTooltip || ShowingWorldObjectTooltip;
        }

        public void ToggleBlockSpecialTooltips(bool blocked)
        {
            SpecialTooltipsBlocked = blocked;
        }
    }
}
