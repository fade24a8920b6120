/*
 * Checks how VMMultiGraphicDropdown tints its graphics and raises pointer events; its enter and
 * exit events are wired as serialized persistent calls.
 */
using IXRANEX.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace IXRANEX.Tests
{
    [Collection("Unity")]
    public class VMMultiGraphicDropdownTests : VisualManagementRig
    {
        /// <summary>
        /// JSON for a UnityEvent with one persistent call to the receiver's OnRaised; m_Mode 1 is
        /// PersistentListenerMode.Void, a call with no argument.
        /// </summary>
        private string Calls(EventReceiver receiver) => "{\"m_PersistentCalls\":{\"m_Calls\":[{\"m_Target\":" + Ref(receiver) + ",\"m_MethodName\":\"OnRaised\",\"m_Mode\":1}]}}";

        [Fact]
        public void DropdownTintsItsGraphicsPerStateAndRaisesPointerEvents()
        {
            EventReceiver enter = Load<EventReceiver>("{}");
            EventReceiver exit = Load<EventReceiver>("{}");
            Image free = Graphic();
            Image forced = Graphic();
            VMMultiGraphicDropdown dropdown = Load<VMMultiGraphicDropdown>("{\"EventPointerEnter\":" + Calls(enter) + ",\"EventPointerExit\":" + Calls(exit) + ",\"AdditionalTargetGraphics\":["
                + Entry(free) + "," + Entry(forced, ",\"ForceToTakeSelectedColorIfSelectedState\":true,\"ForceToTakeHighlightedColorIfHighlightedState\":true") + "]}");
            bool interactable = true;
            dropdown.EventChangeInteractibility += value => interactable = value;
            Host.PlayFrame();

            Tinted(Normal, free, forced);
            dropdown.OnPointerEnter(Pointer);
            Tinted(Highlighted, free, forced);
            dropdown.OnPointerDown(Pointer);
            Tinted(Pressed, free, forced);
            dropdown.OnPointerUp(Pointer);
            dropdown.OnPointerExit(Pointer);
            Tinted(Normal, free, forced);
            Assert.Equal((1, 1), (enter.Calls, exit.Calls));
            dropdown.OnSelect(Event);
            Tinted(Selected, free, forced);
            dropdown.SetInteractibilityListenable(false);
            Tinted(Disabled, free, forced);
            // SetInteractibilityListenable(false) raises EventChangeInteractibility with false.
            Assert.False(interactable);
        }
    }
}
