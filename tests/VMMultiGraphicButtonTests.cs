/*
 * Checks VMMultiGraphicButton: the pointer and selection events it raises, how it tints its main
 * and additional graphics in each selection state, and repeated clicks while a press is held.
 * Buttons are loaded from JSON through VisualManagementRig. m_TargetGraphic is always set, and any
 * further graphics are listed in AdditionalTargetGraphics.
 */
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
        private VMMultiGraphicButton Button(string more) => Load<VMMultiGraphicButton>("{\"m_TargetGraphic\":" + Ref(Graphic()) + "," + more + "}");

        [Fact]
        public void ButtonRaisesItsEventsAndForcesColoursWhenDisabled()
        {
            Image extra = Graphic();
            VMMultiGraphicButton button = Button("\"AdditionalTargetGraphics\":[" + Entry(extra, ",\"ForceToTakeSelectedColorIfSelectedState\":true") + "]");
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
            button.OnPointerClick(Pointer);
            button.OnPointerExit(Pointer);
            Assert.False(button.ThisButtonIsHovered);
            button.SetInteractibilityListenable(false);
            // Selecting while not interactable first shows the disabled colour. After a frame, the
            // entry with ForceToTakeSelectedColorIfSelectedState takes the selected colour, and it
            // returns to disabled after deselect.
            button.OnSelect(Event);
            Tinted(Disabled, extra);
            Host.PlayFrame();
            Tinted(Selected, extra);
            button.OnDeselect(Event);
            Host.PlayFrame();
            Tinted(Disabled, extra);
            Assert.Equal(new[] { "enter", "click", "exit", "interactable False", "select", "deselect" }, events);

            // Initialize resets the extra graphic to white, and ForceRefreshState applies the
            // disabled colour again.
            button.Initialize();
            Assert.Equal(Color.white, extra.CrossFadedColor);
            button.ForceRefreshState();
            Tinted(Disabled, extra);
        }

        [Fact]
        public void EachStateTintsGraphicAndListWithBlockColour()
        {
            Image main = Graphic();
            Image listed = Graphic();
            Image plain = Graphic();
            VMMultiGraphicButton button = Button("\"UseAdditionalGraphicList\":true,\"AdditionalTargetGraphics\":["
                + Entry(main, ",\"GraphicList\":[" + Ref(listed) + "]") + ",{\"Graphic\":" + Ref(plain) + "}]");

            Tinted(Normal, main, listed);
            // The entry without a GraphicList is expected at the default ColorBlock colours.
            Assert.Equal(ColorBlock.defaultColorBlock.normalColor, plain.CrossFadedColor);
            button.OnPointerEnter(Pointer);
            Tinted(Highlighted, main, listed);
            Assert.Equal(ColorBlock.defaultColorBlock.highlightedColor, plain.CrossFadedColor);
            button.OnPointerDown(Pointer);
            Tinted(Pressed, main, listed);
            button.OnPointerUp(Pointer);
            button.OnPointerExit(Pointer);
            Tinted(Normal, main, listed);
            button.OnSelect(Event);
            Tinted(Selected, main, listed);
            button.OnSubmit(Event);
            Tinted(Pressed, main, listed);
            // After submit, ten frames bring the pressed tint back to selected.
            for (int i = 0; i < 10; i++)
            {
                Host.PlayFrame();
            }
            Tinted(Selected, main, listed);
            button.SetInteractibilityListenable(false);
            Tinted(Disabled, main, listed);
        }

        [Fact]
        public void HeldPressRepeatsClickAtIntervalsSteppingToFinal()
        {
            VMMultiGraphicButton button = Button("\"UseRepeatClickEventOnLongPress\":true,\"LongPressThreshold\":0.405,\"InitialIntervalBetweenLongPressEvents\":0.205,"
                + "\"FinalIntervalBetweenLongPressEvents\":0.055,\"StepsToReachFinalIntervalValue\":3");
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
            // Each frame is 0.01 s. After the first click come gaps of 16, 11 and then 6 frames,
            // as the interval shrinks by (0.205 − 0.055) / 3 = 0.05 s per step down to 0.055 s.
            Assert.Equal(new[] { 41, 57, 68, 74, 80, 86 }, clicks);
            button.OnPointerUp(Pointer);
            Hold(13);
            clicks.Clear();
            button.OnPointerDown(Pointer);
            Hold(58);
            // Frame numbers continue from 100 after the release. The new press repeats the offsets
            // 41 and 57, so the hold timing starts over.
            Assert.Equal(new[] { 141, 157 }, clicks);
        }
    }
}
