using System.Collections.Generic;
using IXRANEX.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace IXRANEX.Tests
{
    [Collection("Unity")]
    public class VMMultiGraphicButtonTests : VisualManagementRig
    {
        [Fact]
        public void HostDrivenButtonRaisesItsEventsAndForcesColoursWhenNotInteractable()
        {
            Image extra = Graphic();
            ColorBlock colors = Distinct(0.25f);
            VMMultiGraphicButton button = Load<VMMultiGraphicButton>("{\"m_TargetGraphic\":" + Ref(Graphic()) + ",\"AdditionalTargetGraphics\":[{\"Graphic\":"
                + Ref(extra) + ",\"Colors\":" + Block(colors) + ",\"ForceToTakeSelectedColorIfSelectedState\":true}]}");
            List<string> events = new List<string>();
            button.onClick.AddListener(() => events.Add("click"));
            button.EventPointerEnter.AddListener(() => events.Add("enter"));
            button.EventPointerExit.AddListener(() => events.Add("exit"));
            button.EventButtonSelected += () => events.Add("select");
            button.EventButtonDeselected += () => events.Add("deselect");
            button.EventChangeInteractibility += interactable => events.Add("interactable " + interactable);
            Host.PlayFrame();

            button.OnPointerEnter(Pointer);
            Assert.True(button.ThisButtonIsHovered);
            button.OnPointerDown(Pointer);
            button.OnPointerUp(Pointer);
            button.OnPointerClick(Pointer);
            button.OnPointerExit(Pointer);
            Assert.False(button.ThisButtonIsHovered);
            button.SetInteractibilityListenable(false);
            Assert.Equal(colors.disabledColor * 2f, extra.CrossFadedColor);

            button.OnSelect(Event);
            Assert.Equal(colors.disabledColor * 2f, extra.CrossFadedColor);
            Host.PlayFrame();
            Assert.Equal(colors.selectedColor * 2f, extra.CrossFadedColor);
            button.OnDeselect(Event);
            Host.PlayFrame();
            Assert.Equal(colors.disabledColor * 2f, extra.CrossFadedColor);
            Assert.Equal(new[] { "enter", "click", "exit", "interactable False", "select", "deselect" }, events);

            button.Initialize();
            Assert.Equal(Color.white, extra.CrossFadedColor);
            button.ForceRefreshState();
            Assert.Equal((colors.disabledColor * 2f, 0f), (extra.CrossFadedColor, extra.CrossFadeDuration));
        }

        [Fact]
        public void EachStateTintsTheGraphicAndItsListWithTheBlockColourTimesMultiplier()
        {
            Image main = Graphic();
            Image listed = Graphic();
            Image plain = Graphic();
            ColorBlock colors = Distinct(0.25f);
            VMMultiGraphicButton button = Load<VMMultiGraphicButton>("{\"m_TargetGraphic\":" + Ref(Graphic()) + ",\"UseAdditionalGraphicList\":true,\"AdditionalTargetGraphics\":[{\"Graphic\":"
                + Ref(main) + ",\"Colors\":" + Block(colors) + ",\"GraphicList\":[" + Ref(listed) + "]},{\"Graphic\":" + Ref(plain) + "}]}");
            void Expect(Color color)
            {
                Assert.Equal((color * 2f, color * 2f), (main.CrossFadedColor, listed.CrossFadedColor));
            }

            Expect(colors.normalColor);
            Assert.Equal(ColorBlock.defaultColorBlock.normalColor, plain.CrossFadedColor);
            button.OnPointerEnter(Pointer);
            Expect(colors.highlightedColor);
            Assert.Equal(ColorBlock.defaultColorBlock.highlightedColor, plain.CrossFadedColor);
            button.OnPointerDown(Pointer);
            Expect(colors.pressedColor);
            button.OnPointerUp(Pointer);
            button.OnPointerExit(Pointer);
            Expect(colors.normalColor);
            button.OnSelect(Event);
            Expect(colors.selectedColor);
            button.OnSubmit(Event);
            Expect(colors.pressedColor);
            for (int i = 0; i < 10; i++)
            {
                Host.PlayFrame();
            }
            Expect(colors.selectedColor);
            button.SetInteractibilityListenable(false);
            Expect(colors.disabledColor);
        }

        [Fact]
        public void HeldPressRepeatsClickFromThresholdWithIntervalsSteppingToTheFinalOne()
        {
            VMMultiGraphicButton button = Load<VMMultiGraphicButton>("{\"m_TargetGraphic\":" + Ref(Graphic()) + ",\"UseRepeatClickEventOnLongPress\":true,\"LongPressThreshold\":0.405,"
                + "\"InitialIntervalBetweenLongPressEvents\":0.205,\"FinalIntervalBetweenLongPressEvents\":0.055,\"StepsToReachFinalIntervalValue\":3}");
            int frame = 0;
            List<int> clicks = new List<int>();
            button.onClick.AddListener(() => clicks.Add(frame));
            void Hold(int frames)
            {
                for (int i = 0; i < frames; i++, frame++)
                {
                    Host.PlayFrame(0.01f);
                }
            }

            button.OnPointerDown(Pointer);
            Hold(87);
            Assert.Equal(new[] { 41, 57, 68, 74, 80, 86 }, clicks);

            button.OnPointerUp(Pointer);
            Hold(13);
            clicks.Clear();
            button.OnPointerDown(Pointer);
            Hold(58);
            Assert.Equal(new[] { 141, 157 }, clicks);
        }
    }
}
