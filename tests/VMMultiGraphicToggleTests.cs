/*
 * Exercises VMMultiGraphicToggle through the shared rig: each test builds toggles, groups and
 * checkmarks from JSON, drives them with direct pointer, select and submit calls, and then checks
 * colours through Tinted or checks the events and active flags they raise. Toggle gives each
 * toggle exactly one additional target graphic that carries the rig's shared colour entry. As a
 * result, every colour check compares against Normal, Highlighted, Pressed, Selected, IsOn or
 * ForGroup.
 */
using System.Collections.Generic;
using IXRANEX.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace IXRANEX.Tests
{
    [Collection("Unity")]
    public class VMMultiGraphicToggleTests : VisualManagementRig
    {
        /// <summary>
        /// The extra JSON in more is pasted ahead of the other keys, so it must end with a comma,
        /// as in "\"m_IsOn\":true,". A null group leaves m_Group out through Unity's object-to-bool
        /// conversion.
        /// </summary>
        private VMMultiGraphicToggle Toggle(Graphic graphic, string more = "", Component group = null) => Load<VMMultiGraphicToggle>("{" + more
            + (group ? "\"m_Group\":" + Ref(group) + "," : "") + "\"AdditionalTargetGraphics\":[" + Entry(graphic) + "]}");

        /// <summary>
        /// Runs the whole pointer sequence of a real click and ends with exit, so the toggle is
        /// left neither hovered nor pressed.
        /// </summary>
        private static void Click(VMMultiGraphicToggle toggle)
        {
            toggle.OnPointerEnter(Pointer);
            toggle.OnPointerDown(Pointer);
            toggle.OnPointerUp(Pointer);
            toggle.OnPointerClick(Pointer);
            toggle.OnPointerExit(Pointer);
        }

        [Fact]
        public void ToggleRaisesItsEventsAndTakesIsOnColour()
        {
            Image graphic = Graphic();
            VMMultiGraphicToggle toggle = Toggle(graphic);
            List<string> events = new List<string>();
            toggle.EventToggleOn.AddListener(() => events.Add("on"));
            toggle.EventToggleOff.AddListener(() => events.Add("off"));
            toggle.onValueChanged.AddListener(value => events.Add("value " + value));
            toggle.EventToggleChangedState += (sender, state) => events.Add("state " + state);
            Host.PlayFrame();

            Click(toggle);
            Tinted(IsOn, graphic);
            toggle.OnSubmit(Event);
            Host.PlayFrame();
            Tinted(Normal, graphic);
            toggle.SetIsOnWithoutNotifyAndRefreshVisualState(true);
            Host.PlayFrame();
            Tinted(IsOn, graphic);
            // Enter, down and up give states 1, 2 and 1. The click raises value True and then on,
            // before exit gives state 0. Submit raises value False and off, followed by another
            // state 0. The without-notify call adds no entry.
            Assert.Equal(new[] { "state 1", "state 2", "state 1", "value True", "on", "state 0", "value False", "off", "state 0" }, events);
        }

        [Fact]
        public void OnToggleTakesIsOnColourUnlessStateColourIsForced()
        {
            Image free = Graphic();
            Image forced = Graphic();
            // Only the second entry sets the three force flags, so the two graphics share the same
            // colours and differ only through those flags.
            VMMultiGraphicToggle toggle = Load<VMMultiGraphicToggle>("{\"m_IsOn\":true,\"AdditionalTargetGraphics\":[" + Entry(free) + "," + Entry(forced,
                ",\"ForceToTakeHighlightedColorIfHighlightedState\":true,\"ForceToTakePressedColorIfPressedState\":true,\"ForceToTakeSelectedColorIfSelectedState\":true") + "]}");

            toggle.OnPointerEnter(Pointer);
            Tinted(Highlighted, forced);
            toggle.OnPointerDown(Pointer);
            Tinted(Pressed, forced);
            toggle.OnPointerUp(Pointer);
            toggle.OnPointerExit(Pointer);
            // Once the pointer has left, the on toggle shows IsOn on both graphics, forced or not.
            Tinted(IsOn, free, forced);
            toggle.OnSelect(Event);
            // While the toggle is selected, only the forced graphic swaps IsOn for Selected.
            Tinted(Selected, forced);
            Tinted(IsOn, free);
        }

        [Fact]
        public void TwoClicksWithinTheThresholdRaiseQuickToggle()
        {
            VMMultiGraphicToggle toggle = Toggle(Graphic(), "\"WithQuickToggle\":true,\"QuickToggleThreshold\":0.3,");
            int quick = 0;
            toggle.EventQuickToggle.AddListener(() => quick++);
            // One second passes before the first click, which is well beyond the 0.3 threshold.
            Host.PlayFrame(1f);

            Click(toggle);
            Host.PlayFrame(0.2f);
            Click(toggle);
            // The two clicks are 0.2 apart, under the 0.3 threshold, so EventQuickToggle fires
            // once.
            Assert.Equal(1, quick);
            Host.PlayFrame(0.4f);
            Click(toggle);
            // A gap of 0.4 exceeds 0.3, so the count stays at one.
            Assert.Equal(1, quick);
        }

        [Fact]
        public void OthersInColourGroupTakeGroupColourWhileOneIsHoveredOrOnPerFlags()
        {
            VMToggleGroup group = Load<VMToggleGroup>("{\"UseColorForToggleGroup\":true,\"m_AllowSwitchOff\":true}");
            Image first = Graphic();
            Image second = Graphic();
            VMMultiGraphicToggle firstToggle = Toggle(first, "\"m_IsOn\":true,", group);
            VMMultiGraphicToggle secondToggle = Toggle(second, "", group);
            Host.PlayFrame();

            group.OnPointerEnter(Pointer);
            secondToggle.OnPointerEnter(Pointer);
            // While the group and second are hovered, first keeps IsOn and only second takes
            // Highlighted.
            Tinted(IsOn, first);
            Tinted(Highlighted, second);
            Click(secondToggle);
            group.OnPointerExit(Pointer);
            // After the click and after the pointer leaves the group, first shows the group colour
            // while second shows IsOn.
            Tinted(ForGroup, first);
            Tinted(IsOn, second);
            group.OnPointerEnter(Pointer);
            Click(secondToggle);
            // Clicking second again with the group hovered still leaves first in the group colour.
            Tinted(ForGroup, first);
            group.OnPointerExit(Pointer);
            // Once the pointer leaves, neither toggle shows IsOn and both fall back to Normal.
            Tinted(Normal, first, second);
            // Turning first on without notify and playing a frame makes second take the group
            // colour.
            firstToggle.SetIsOnWithoutNotifyAndRefreshVisualState(true);
            Host.PlayFrame();
            Tinted(IsOn, first);
            Tinted(ForGroup, second);

            // The no-switch-off variant needs its own flag. With it set, hovering just the off
            // toggle tints the on one, and leaving restores IsOn.
            VMToggleGroup noSwitchOff = Load<VMToggleGroup>("{\"UseColorForToggleGroup\":true,\"ToggleGroupColorForNoSwitchOffVariant\":true}");
            Image on = Graphic();
            Toggle(on, "\"m_IsOn\":true,", noSwitchOff);
            VMMultiGraphicToggle off = Toggle(Graphic(), "", noSwitchOff);
            off.OnPointerEnter(Pointer);
            Tinted(ForGroup, on);
            off.OnPointerExit(Pointer);
            Tinted(IsOn, on);
        }

        [Fact]
        public void ValidatingWithoutNotifyTurnsFirstOnAndLeavesOneOn()
        {
            // The group is loaded inactive so that its enable-time validation runs only after both
            // toggles reference it.
            VMToggleGroup group = Load<VMToggleGroup>("{\"DisableNotifyIsOnAfterOnEnableValidation\":true}", false);
            Image first = Graphic();
            VMMultiGraphicToggle firstToggle = Toggle(first, "", group);
            VMMultiGraphicToggle secondToggle = Toggle(Graphic(), "", group);
            int notified = 0;
            firstToggle.onValueChanged.AddListener(value => notified++);
            secondToggle.onValueChanged.AddListener(value => notified++);

            group.gameObject.SetActive(true);
            Host.PlayFrame();
            // Activation has turned the first toggle on, even though neither toggle's JSON set
            // m_IsOn.
            Tinted(IsOn, first);
            // Disabling the group lets second be switched on behind its back. Re-enabling
            // validates again, which keeps first on and turns second back off, with no
            // onValueChanged call at any point.
            group.enabled = false;
            secondToggle.SetIsOnWithoutNotify(true);
            group.enabled = true;
            Assert.Equal((true, false, 0), (firstToggle.isOn, secondToggle.isOn, notified));
        }

        [Fact]
        public void ToggleHandsItsGraphicsToItsCheckmarkWhenSwitched()
        {
            Image graphic = Graphic();
            VMMultiGraphicCheckmark checkmark = Load<VMMultiGraphicCheckmark>("{\"IsOnColor\":" + Rgba(IsOn) + "}");
            VMMultiGraphicCheckmark hiding = Load<VMMultiGraphicCheckmark>("{\"HideOnIsOn\":true}");
            VMMultiGraphicToggle toggle = Toggle(graphic, "\"Checkmark\":" + Ref(checkmark) + ",");
            VMMultiGraphicToggle hidingToggle = Toggle(Graphic(), "\"Checkmark\":" + Ref(hiding) + ",");

            Click(toggle);
            Click(hidingToggle);
            // Passing true also finds inactive children. The checkmark object has no Image of its
            // own, so exactly one Image appears beneath it after the click.
            Image clone = Assert.Single(checkmark.GetComponentsInChildren<Image>(true));
            // The child takes the checkmark's IsOnColor as a plain colour, not the doubled
            // cross-faded one, and the toggle's own graphic is deactivated.
            Assert.Equal((IsOn, true, false), (clone.color, clone.gameObject.activeInHierarchy, graphic.gameObject.activeSelf));
            Assert.False(hiding.gameObject.activeSelf);

            Click(toggle);
            Click(hidingToggle);
            // Switching off deactivates the checkmark and its child and shows the toggle's graphic
            // again, while the HideOnIsOn checkmark becomes active again.
            Assert.Equal((false, false, true), (checkmark.gameObject.activeSelf, clone.gameObject.activeSelf, graphic.gameObject.activeSelf));
            Assert.True(hiding.gameObject.activeSelf);
        }
    }
}
