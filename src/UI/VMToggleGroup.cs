/*
 * Extends Unity's ToggleGroup so that VMMultiGraphicToggle members color one another as a group.
 * Toggles registered here report state and value changes back to the group. The group then either
 * applies a group transition to the other toggles or resets them to their own state. Hover
 * tracking suppresses some resets, and leaving the group forces a full refresh.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace IXRANEX.UI
{
    /// <summary>
    /// If you use OnEnable to unregister any toggle/vmtoggle including this one from this toggle group, don't forget to use this <see cref="DisableNotifyIsOnAfterOnEnableValidation"/> variable to avoid broken notify chain, when used inside OnEnable
    /// </summary>
    public class VMToggleGroup : ToggleGroup, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Read in OnEnable: when true, the on-state is validated without firing toggle callbacks.
        /// </summary>
        [SerializeField] public bool DisableNotifyIsOnAfterOnEnableValidation;

        [Header("Toggle Group color options")]
        [SerializeField] public bool UseColorForToggleGroup;

        /// <summary>
        /// When set, disabled toggles keep their own visuals instead of taking the group color.
        /// </summary>
        [SerializeField] private bool ExcludeNotInteractableTogglesFromToggleGroupColor;
        /// <summary>
        /// When set, a toggle being on no longer exempts it from group transitions, and the
        /// value-changed listener is not added.
        /// </summary>
        [SerializeField] private bool ToggleGroupColorForNoSwitchOffVariant;
        /// <summary>
        /// When set, only state changes repaint the other toggles; value changes do not.
        /// </summary>
        [SerializeField] private bool SetOtherTogglesColorOnlyOnStateChanged;

        /// <summary>
        /// While true, resets to a toggle's own visuals are skipped in the value-changed path and
        /// the Normal/Disabled path.
        /// </summary>
        private bool IsToggleGroupBeingHovered;

        protected override void OnEnable()
        {
            if (DisableNotifyIsOnAfterOnEnableValidation)
            {
                EnsureValidStateNoNotify();
            }
            else
            {
                base.EnsureValidState();
            }
        }

        public void RegisterToggleForCustomEvents(VMMultiGraphicToggle vmToggle)
        {
            if (!UseColorForToggleGroup) return;
            // Removing the handler before adding it keeps repeated registration from attaching it
            // twice.
            vmToggle.EventToggleChangedState -= SetOtherTogglesColorOnStateChanged;
            vmToggle.EventToggleChangedState += SetOtherTogglesColorOnStateChanged;
            if (ToggleGroupColorForNoSwitchOffVariant || SetOtherTogglesColorOnlyOnStateChanged) return;
            vmToggle.onValueChanged.AddListener(SetOtherTogglesColorOnValueChanged);
        }

        public void UnregisterToggleFromCustomEvents(VMMultiGraphicToggle vmToggle)
        {
            vmToggle.EventToggleChangedState -= SetOtherTogglesColorOnStateChanged;
            // Both handlers are removed whatever the flags were at registration; removing a
            // handler that was never added has no effect.
            vmToggle.onValueChanged.RemoveListener(SetOtherTogglesColorOnValueChanged);
        }

        public void RefreshIsOnVisuals(bool active)
        {
            SetOtherTogglesColorOnValueChanged(active);
        }

        /// <summary>
        /// set others toggles color when actual toggle changed 
        /// </summary>
        private void SetOtherTogglesColorOnValueChanged(bool active)
        {
            // When a toggle turns on, each other toggle that is off gets the group transition,
            // unless it is excluded as disabled. When a toggle turns off, every toggle resets to
            // its own state unless the pointer is over the group.
            foreach (Toggle toggle in m_Toggles)
            {
                if (!(toggle is VMMultiGraphicToggle vmToggle)) continue;

                if (active)
                {
                    if (!vmToggle.isOn &&
                        (!ExcludeNotInteractableTogglesFromToggleGroupColor ||
                         vmToggle.ProvideCurrentToggleState != (int)SelectionState.Disabled))
                    {
                        vmToggle.DoStateTransitionFromToggleGroup(false);
                    }
                }
                else
                {
                    if (IsToggleGroupBeingHovered) continue;

                    vmToggle.ResetVisualsToCurrentState(false);
                }
            }
        }

        public void ForceRefreshVisualsOnToggles()
        {
            foreach (Toggle toggle in m_Toggles)
            {
                if (!(toggle is VMMultiGraphicToggle vmToggle)) continue;

                // The first branch runs only when the variant flag is false, so the calls there
                // pass false. The else branch, reached when no toggle is on or the variant is set,
                // resets every toggle.
                if (AnyTogglesOn() && !ToggleGroupColorForNoSwitchOffVariant)
                {
                    if (vmToggle.isOn || (ExcludeNotInteractableTogglesFromToggleGroupColor && vmToggle.ProvideCurrentToggleState == (int)SelectionState.Disabled))
                    {
                        vmToggle.ResetVisualsToCurrentState(ToggleGroupColorForNoSwitchOffVariant);
                    }
                    else
                    {
                        vmToggle.DoStateTransitionFromToggleGroup(ToggleGroupColorForNoSwitchOffVariant);
                    }
                }
                else
                {
                    vmToggle.ResetVisualsToCurrentState(ToggleGroupColorForNoSwitchOffVariant);
                }
            }
        }


        private void SetOtherTogglesColorOnStateChanged(VMMultiGraphicToggle toggle, int state)
        {
            foreach (Toggle t in m_Toggles)
            {
                if (!(t is VMMultiGraphicToggle vmt)) continue;
                // Normal and Disabled repaint the group as ForceRefreshVisualsOnToggles does, but
                // skip resets while hovered. Highlighted, Pressed and Selected give every toggle
                // except the sender the group transition, unless it is on (outside the variant) or
                // excluded as disabled.
                switch (state)
                {
                    case (int)SelectionState.Normal:
                    case (int)SelectionState.Disabled:
                        if (AnyTogglesOn() && !ToggleGroupColorForNoSwitchOffVariant)
                        {
                            if (vmt.isOn || (ExcludeNotInteractableTogglesFromToggleGroupColor && vmt.ProvideCurrentToggleState == (int)SelectionState.Disabled))
                            {
                                vmt.ResetVisualsToCurrentState(ToggleGroupColorForNoSwitchOffVariant);
                            }
                            else
                            {
                                vmt.DoStateTransitionFromToggleGroup(ToggleGroupColorForNoSwitchOffVariant);
                            }
                        }
                        else
                        {
                            if (IsToggleGroupBeingHovered) continue;
                            vmt.ResetVisualsToCurrentState(ToggleGroupColorForNoSwitchOffVariant);
                        }

                        break;
                    default:
                    {
                        if (vmt == toggle) continue;
                        if ((vmt.isOn && !ToggleGroupColorForNoSwitchOffVariant) ||
                            (ExcludeNotInteractableTogglesFromToggleGroupColor && vmt.ProvideCurrentToggleState == (int)SelectionState.Disabled))
                        {
                            vmt.ResetVisualsToCurrentState(ToggleGroupColorForNoSwitchOffVariant);
                        }
                        else
                        {
                            vmt.DoStateTransitionFromToggleGroup(ToggleGroupColorForNoSwitchOffVariant);
                        }

                        break;
                    }
                }
            }
        }

        private void EnsureValidStateNoNotify()
        {
            // With switch-off forbidden and nothing on, the first toggle is turned on and the
            // others off, all without callbacks.
            if (!allowSwitchOff && !AnyTogglesOn() && m_Toggles.Count != 0)
            {
                m_Toggles[0].SetIsOnWithoutNotify(true);
                NotifyToggleOn(m_Toggles[0], false);
            }

            IEnumerable<Toggle> activeToggles = ActiveToggles();
            // If several toggles are on, only the first active one stays on. For example, with B
            // and C on, C is turned off silently.
            if (activeToggles.Count() > 1)
            {
                Toggle toggleException = GetFirstActiveToggle();

                foreach (Toggle activeToggle in activeToggles)
                    if (activeToggle != toggleException)
                        activeToggle.SetIsOnWithoutNotify(false);
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            IsToggleGroupBeingHovered = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            IsToggleGroupBeingHovered = false;
            if (!UseColorForToggleGroup) return;
            // Hovering may have skipped resets, so leaving the group repaints every toggle.
            ForceRefreshVisualsOnToggles();
        }

        /// <summary>
        /// These values are compared as ints with ProvideCurrentToggleState, so those checks depend
        /// on this numbering.
        /// </summary>
        private enum SelectionState
        {
            Normal = 0,
            Highlighted = 1,
            Pressed = 2,
            Selected = 3,
            Disabled = 4,
        }
    }
}
