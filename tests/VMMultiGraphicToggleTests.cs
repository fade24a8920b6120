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
        private static readonly ColorBlock Colors = Distinct(0.25f);
        private static readonly Color IsOn = new Color(0.5f, 0.25f, 0f, 1f);
        private static readonly Color ForGroup = new Color(0.125f, 0.125f, 0.125f, 1f);

        private VMMultiGraphicToggle Toggle(Image graphic, string more)
        {
            return Load<VMMultiGraphicToggle>("{" + more + "\"AdditionalTargetGraphics\":[{\"Graphic\":" + Ref(graphic) + ",\"Colors\":" + Block(Colors)
                + ",\"IsOnColor\":" + Rgba(IsOn) + ",\"ColorForToggleGroup\":" + Rgba(ForGroup) + "}]}");
        }

        private void Click(VMMultiGraphicToggle toggle, bool leave = true)
        {
            toggle.OnPointerEnter(Pointer);
            toggle.OnPointerDown(Pointer);
            toggle.OnPointerUp(Pointer);
            toggle.OnPointerClick(Pointer);
            if (leave)
            {
                toggle.OnPointerExit(Pointer);
            }
        }

        [Fact]
        public void HostDrivenToggleRaisesOnOffAndStateEventsAndTakesIsOnColour()
        {
            Image graphic = Graphic();
            VMMultiGraphicToggle toggle = Toggle(graphic, "");
            List<string> events = new List<string>();
            toggle.EventToggleOn.AddListener(() => events.Add("on"));
            toggle.EventToggleOff.AddListener(() => events.Add("off"));
            toggle.onValueChanged.AddListener(value => events.Add("value " + value));
            toggle.EventToggleChangedState += (sender, state) => events.Add("state " + state);
            Host.PlayFrame();

            Click(toggle);
            Assert.Equal(IsOn * 2f, graphic.CrossFadedColor);
            toggle.OnSubmit(Event);
            Host.PlayFrame();
            Assert.Equal(Colors.normalColor * 2f, graphic.CrossFadedColor);
            Assert.Equal(new[] { "state 1", "state 2", "state 1", "value True", "on", "state 0", "value False", "off" }, events);

            events.Clear();
            toggle.SetIsOnWithoutNotifyAndRefreshVisualState(true);
            Host.PlayFrame();
            Assert.True(toggle.isOn);
            Assert.Equal(IsOn * 2f, graphic.CrossFadedColor);
            Assert.Equal(new[] { "state 0" }, events);
        }

        [Fact]
        public void OnToggleTakesIsOnColourUnlessTheStateColourIsForced()
        {
            Image free = Graphic();
            Image forced = Graphic();
            VMMultiGraphicToggle toggle = Load<VMMultiGraphicToggle>("{\"m_IsOn\":true,\"AdditionalTargetGraphics\":[{\"Graphic\":" + Ref(free) + ",\"Colors\":" + Block(Colors)
                + ",\"IsOnColor\":" + Rgba(IsOn) + "},{\"Graphic\":" + Ref(forced) + ",\"Colors\":" + Block(Colors) + ",\"IsOnColor\":" + Rgba(IsOn)
                + ",\"ForceToTakeHighlightedColorIfHighlightedState\":true,\"ForceToTakePressedColorIfPressedState\":true,\"ForceToTakeSelectedColorIfSelectedState\":true}]}");
            void Expect(Color forcedColor)
            {
                Assert.Equal((IsOn * 2f, forcedColor * 2f), (free.CrossFadedColor, forced.CrossFadedColor));
            }

            toggle.OnPointerEnter(Pointer);
            Expect(Colors.highlightedColor);
            toggle.OnPointerDown(Pointer);
            Expect(Colors.pressedColor);
            toggle.OnPointerUp(Pointer);
            toggle.OnPointerExit(Pointer);
            Expect(IsOn);
            toggle.OnSelect(Event);
            Expect(Colors.selectedColor);
            toggle.SetInteractibilityListenable(false);
            Assert.Equal((IsOn * 2f, IsOn * 2f), (free.CrossFadedColor, forced.CrossFadedColor));
        }

        [Fact]
        public void TwoClicksWithinTheThresholdRaiseQuickToggle()
        {
            VMMultiGraphicToggle toggle = Toggle(Graphic(), "\"WithQuickToggle\":true,\"QuickToggleThreshold\":0.3,");
            int quick = 0;
            toggle.EventQuickToggle.AddListener(() => quick++);
            Host.PlayFrame(1f);

            Click(toggle);
            Host.PlayFrame(0.2f);
            Click(toggle);
            Assert.Equal(1, quick);
            Host.PlayFrame(0.4f);
            Click(toggle);
            Assert.Equal(1, quick);
        }

        [Fact]
        public void InAColourGroupOtherTogglesTakeGroupColourWhileOneIsHoveredOrOnAndReturnAfter()
        {
            VMToggleGroup group = Load<VMToggleGroup>("{\"UseColorForToggleGroup\":true,\"ExcludeNotInteractableTogglesFromToggleGroupColor\":true,\"m_AllowSwitchOff\":true}");
            Image first = Graphic();
            Image second = Graphic();
            Image disabled = Graphic();
            string member = "\"m_Group\":" + Ref(group) + ",";
            VMMultiGraphicToggle firstToggle = Toggle(first, member + "\"m_IsOn\":true,");
            VMMultiGraphicToggle secondToggle = Toggle(second, member);
            Toggle(disabled, member + "\"m_Interactable\":false,");
            void Expect(Color a, Color b)
            {
                Assert.Equal((a * 2f, b * 2f, Colors.disabledColor * 2f), (first.CrossFadedColor, second.CrossFadedColor, disabled.CrossFadedColor));
            }
            Host.PlayFrame();

            group.OnPointerEnter(Pointer);
            secondToggle.OnPointerEnter(Pointer);
            Expect(IsOn, Colors.highlightedColor);
            Click(secondToggle);
            group.OnPointerExit(Pointer);
            Expect(ForGroup, IsOn);

            group.OnPointerEnter(Pointer);
            Click(secondToggle);
            Expect(ForGroup, Colors.normalColor);
            group.OnPointerExit(Pointer);
            Expect(Colors.normalColor, Colors.normalColor);

            firstToggle.SetIsOnWithoutNotifyAndRefreshVisualState(true);
            Host.PlayFrame();
            Expect(IsOn, ForGroup);
        }

        [Fact]
        public void NoSwitchOffVariantTintsOnlyTheOnToggleWhileAnotherIsHovered()
        {
            VMToggleGroup group = Load<VMToggleGroup>("{\"UseColorForToggleGroup\":true,\"ToggleGroupColorForNoSwitchOffVariant\":true}");
            Image first = Graphic();
            Image second = Graphic();
            Toggle(first, "\"m_Group\":" + Ref(group) + ",\"m_IsOn\":true,");
            VMMultiGraphicToggle secondToggle = Toggle(second, "\"m_Group\":" + Ref(group) + ",");
            Host.PlayFrame();

            secondToggle.OnPointerEnter(Pointer);
            Assert.Equal((ForGroup * 2f, Colors.highlightedColor * 2f), (first.CrossFadedColor, second.CrossFadedColor));
            secondToggle.OnPointerExit(Pointer);
            Assert.Equal((IsOn * 2f, Colors.normalColor * 2f), (first.CrossFadedColor, second.CrossFadedColor));
        }

        [Fact]
        public void GroupValidatingWithoutNotifyTurnsTheFirstOnAndLeavesOneOn()
        {
            VMToggleGroup group = Load<VMToggleGroup>("{\"DisableNotifyIsOnAfterOnEnableValidation\":true}", false);
            Image first = Graphic();
            VMMultiGraphicToggle firstToggle = Toggle(first, "\"m_Group\":" + Ref(group) + ",");
            VMMultiGraphicToggle secondToggle = Toggle(Graphic(), "\"m_Group\":" + Ref(group) + ",");
            int notified = 0;
            firstToggle.onValueChanged.AddListener(value => notified++);
            secondToggle.onValueChanged.AddListener(value => notified++);

            group.gameObject.SetActive(true);
            Host.PlayFrame();
            Assert.Equal((true, false), (firstToggle.isOn, secondToggle.isOn));
            Assert.Equal(IsOn * 2f, first.CrossFadedColor);

            group.enabled = false;
            secondToggle.SetIsOnWithoutNotify(true);
            group.enabled = true;
            Assert.Equal((true, false, 0), (firstToggle.isOn, secondToggle.isOn, notified));
        }

        [Fact]
        public void CheckmarkClonesTheGraphicsInIsOnColourWhenOnAndHidesThemWhenOff()
        {
            VMMultiGraphicCheckmark checkmark = Load<VMMultiGraphicCheckmark>("{\"IsOnColor\":" + Rgba(IsOn) + "}");
            VMMultiGraphicCheckmark hiding = Load<VMMultiGraphicCheckmark>("{\"HideOnIsOn\":true}");
            List<Graphic> graphics = new List<Graphic> { Graphic(), Graphic() };
            graphics[1].rectTransform.anchoredPosition = new Vector2(3f, 4f);

            checkmark.Set(graphics, true);
            hiding.Set(graphics, true);
            Image[] clones = checkmark.GetComponentsInChildren<Image>(true);
            Assert.Equal(2, clones.Length);
            Assert.All(clones, clone => Assert.Equal((IsOn, true), (clone.color, clone.gameObject.activeInHierarchy)));
            Assert.Equal(new Vector2(3f, 4f), clones[1].rectTransform.anchoredPosition);
            Assert.All(graphics, graphic => Assert.False(graphic.gameObject.activeSelf));
            Assert.False(hiding.gameObject.activeSelf);

            checkmark.Set(graphics, false);
            hiding.Set(graphics, false);
            Assert.False(checkmark.gameObject.activeSelf);
            Assert.All(clones, clone => Assert.False(clone.gameObject.activeSelf));
            Assert.All(graphics, graphic => Assert.True(graphic.gameObject.activeSelf));
            Assert.True(hiding.gameObject.activeSelf);
        }
    }
}
