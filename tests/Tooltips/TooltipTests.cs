/*
 * Drives the tooltip system through TooltipRig and checks what the panel shows: the hover delay
 * and fade, how tooltip elements turn into text components, localisation with variables, size
 * limits, edge placement, auto-scrolling and hiding. Each test creates its own rig in a using
 * declaration, so the rig is disposed when the test ends. Elements are built from JSON and then
 * changed through their setters. rig.Frames then advances time before alpha, text, size and
 * position are checked.
 */
using System.Linq;
using I2.Loc;
using TMPro;
using UnityEngine;
using Xunit;

namespace IXRANEX.Tests;

[Collection("Unity")]
public class TooltipTests
{
    /// <summary>
    /// JSON for a 30-line tooltip. The C# literal "\\n" puts a backslash and an n into the JSON,
    /// which a JSON newline escape reads as a line break. The size and scrolling tests share it as
    /// content taller than the maximum height.
    /// </summary>
    static readonly string Tall = "{'TooltipText':'" + string.Join("\\n", Enumerable.Repeat("line", 30)) + "'}";

    [Fact]
    public void HoverShowsTheTooltipAtTheMouseAfterTheDisplayDelayFadingIn()
    {
        using var rig = new TooltipRig();
        var element = rig.Element("{'TooltipText':'Hello'}");
        TooltipRig.Hover(element);
        // At 0.45 s the panel is already active but still fully transparent; by 0.8 s in total it
        // has faded in completely.
        rig.Frames(0.45f);
        Assert.Equal((true, 0f), (rig.Panel.gameObject.activeSelf, rig.Group.alpha));
        rig.Frames(0.35f);
        Assert.Equal(1f, rig.Group.alpha);
        Assert.Equal(new[] { "Hello" }, rig.Texts());
        Assert.Equal(new Vector2(72, 44), rig.Panel.rect.size);
        Assert.Equal(new Vector3(120, 520, 0), rig.Panel.position);
    }

    [Fact]
    public void ShowWithoutDelayFadesInAfterATenthOfASecond()
    {
        using var rig = new TooltipRig();
        TooltipRig.Hover(rig.Element("{'TooltipText':'Hello','ShowWithoutDelay':true}"));
        rig.Frames(0.25f);
        // Without the delay, the panel is expected to be half faded in after only 0.25 s.
        Assert.Equal(0.5f, rig.Group.alpha, 0.01f);
    }

    [Fact]
    public void ElementsGiveOneTextEachMergingConsecutivePlainTexts()
    {
        using var rig = new TooltipRig();
        var element = rig.Element();
        element.AddTooltipElement("Alpha");
        element.AddTooltipElement("Beta");
        element.AddTooltipElement("Gamma").SetAdditionalValueText("12");
        element.AddTooltipElement("Delta");
        TooltipRig.Hover(element);
        // Alpha and Beta merge into one text joined by a newline. An element with an additional
        // value splits into a label ending in two tabs and a separate value text, and the plain
        // Delta after it starts a new text.
        Assert.Equal(new[] { "Alpha\nBeta", "Gamma\t\t", "12", "Delta" }, rig.Texts());
        // The value text, the third component, is aligned to the top right.
        Assert.Equal(TextAlignmentOptions.TopRight, rig.Content.GetComponentsInChildren<TextMeshProUGUI>()[2].alignment);
        // Replacing the elements and hovering again shows only the new ones after a short Frames
        // call.
        element.SetTooltipElements(new VMTooltip.TooltipElement("One"), new VMTooltip.TooltipElement("Two"));
        TooltipRig.Hover(element);
        rig.Frames(0.05f);
        Assert.Equal(new[] { "One\nTwo" }, rig.Texts());
    }

    [Fact]
    public void SetTooltipElementsKeepsTheAdditionalValueTexts()
    {
        using var rig = new TooltipRig();
        var element = rig.Element();
        var priced = new VMTooltip.TooltipElement("Sword");
        priced.SetAdditionalValueText("12");
        var valueOnly = new VMTooltip.TooltipElement();
        valueOnly.SetAdditionalValueText("3");
        element.SetTooltipElements(priced, valueOnly);
        TooltipRig.Hover(element);
        // An element that has only a value still yields an empty label ending in two tabs, and the
        // value stays readable through TooltipElements.
        Assert.Equal(new[] { "Sword\t\t", "12", "\t\t", "3" }, rig.Texts());
        Assert.Equal("3", element.TooltipElements[1].AdditionalValueText);
    }

    [Fact]
    public void ATooltipShownWithoutAHandleFollowsTheMouseAndFlipsAtTheEdges()
    {
        using var rig = new TooltipRig();
        VMTooltipManager.Instance.ShowTooltip();
        rig.Frames(0.8f);
        Assert.Equal(1f, rig.Group.alpha);
        Assert.Equal(new Vector3(120, 520, 0), rig.Panel.position);
        // For the same point, the hovered tooltip in the placement test lands at (1808, 34, 0)
        // instead.
        Assert.Equal(new Vector3(1860, 30, 0), rig.PlaceAt(1900, 10));
    }

    [Fact]
    public void LocalisedTermsTakeTheirTooltipsVariables()
    {
        // Terms hold placeholders in {[NAME]} form, which are filled from each element's own
        // tooltip variables.
        LocalizationManager.AddTerm("Tip/Count", "You have {[COUNT]} items");
        LocalizationManager.AddTerm("Tip/Gold", "Gold: {[GOLD]}");
        using var rig = new TooltipRig();
        var first = rig.Element("{'ToLocalize':true,'AdditionalLocalizedText':'Sell them'}");
        first.AddTooltipElement("Tip/Count");
        first.SetTooltipVariables("COUNT", "3");
        var second = rig.Element("{'ToLocalize':true}");
        second.AddTooltipElement("Tip/Count");
        second.SetTooltipVariables("COUNT", "7");
        TooltipRig.Hover(first);
        // The first element fills COUNT with its own 3, not the second element's 7, and its
        // AdditionalLocalizedText follows after a blank line.
        Assert.Equal(new[] { "You have 3 items\n\nSell them" }, rig.Texts());
        // SetupTooltip gives the second element a new variable and term; clearing its elements
        // afterwards leaves that term as the only text shown.
        second.SetupTooltip("GOLD", "50", "Tip/Gold");
        second.ClearTooltipElements();
        TooltipRig.Hover(second);
        Assert.Equal(new[] { "Gold: 50" }, rig.Texts());
    }

    [Fact]
    public void AMissingTermShowsTheWrongLocalizationMessage()
    {
        using var rig = new TooltipRig();
        TooltipRig.Hover(rig.Element("{'TooltipText':'Tip/Missing','ToLocalize':true}"));
        // An unknown key is shown after a fixed prefix, both when it comes from TooltipText and
        // when it comes from an element.
        Assert.Equal(new[] { "Wrong Localization!!!! Tip/Missing" }, rig.Texts());
        var element = rig.Element("{'ToLocalize':true}");
        element.AddTooltipElement("Tip/Absent");
        TooltipRig.Hover(element);
        Assert.Equal(new[] { "Wrong Localization!!!! Tip/Absent" }, rig.Texts());
    }

    [Fact]
    public void TheAlternativeTextWinsWhenForcedAndAnEmptyTooltipSaysSo()
    {
        using var rig = new TooltipRig();
        var element = rig.Element("{'TooltipText':'Plain','AlternativeText':'Other','ForceAlternativeText':true}");
        element.AddTooltipElement("Element");
        TooltipRig.Hover(element);
        // With ForceAlternativeText set, the alternative text replaces both the TooltipText and
        // the added element.
        Assert.Equal(new[] { "Other" }, rig.Texts());
        TooltipRig.Hover(rig.Element());
        Assert.Equal(new[] { "Text not set !!!!" }, rig.Texts());
    }

    [Fact]
    public void SizeIsHeldToTheMaximumsOrToTheOverride()
    {
        using var rig = new TooltipRig();
        var wide = rig.Element("{'TooltipText':'" + string.Join(" ", Enumerable.Repeat("word", 20)) + "'}");
        TooltipRig.Hover(wide);
        rig.Frames(0.05f);
        // Twenty words wrap at the 420 width limit into three lines, so the height is 3 lines of
        // 24 plus 20.
        Assert.Equal(new Vector2(420, 3 * 24 + 20), rig.Panel.rect.size);
        var tall = rig.Element(Tall);
        TooltipRig.Hover(tall);
        rig.Frames(0.05f);
        // Thirty lines are held to a height of 620, while the width shrinks to fit the short
        // lines.
        Assert.Equal(new Vector2(62, 620), rig.Panel.rect.size);
        // Load writes OverrideMaxSize onto the existing element, and the override then replaces
        // both limits.
        TooltipRig.Load(wide, "{'OverrideMaxSize':{'x':200,'y':50}}");
        TooltipRig.Hover(wide);
        rig.Frames(0.05f);
        Assert.Equal(new Vector2(200, 50), rig.Panel.rect.size);
    }

    [Fact]
    public void PlacementFlipsAtTheScreenEdgesOrAsTheFixedFlagsSay()
    {
        using var rig = new TooltipRig();
        var element = rig.Element("{'TooltipText':'Hello'}");
        TooltipRig.Hover(element);
        rig.Frames(0.05f);
        // Close to the right and bottom edges, the expected position flips away from them.
        Assert.Equal(new Vector3(1808, 34, 0), rig.PlaceAt(1900, 10));
        TooltipRig.Load(element, "{'FixedLeft':true,'FixedTop':true}");
        Assert.Equal(new Vector3(8, 524, 0), rig.PlaceAt(100, 500));
        // FixedLeft and FixedTop are turned off explicitly before the right and bottom flags are
        // set.
        TooltipRig.Load(element, "{'FixedLeft':false,'FixedTop':false,'FixedRight':true,'FixedBottom':true}");
        Assert.Equal(new Vector3(1920, 30, 0), rig.PlaceAt(1900, 10));
    }

    [Fact]
    public void ContentTallerThanTheMaximumScrollsItself()
    {
        using var rig = new TooltipRig("'ScrollDuration':1");
        TooltipRig.Hover(rig.Element(Tall));
        // The scrollbar starts at 1. The checks below expect about 0.5 after 1.1 s, 0 after 1.8 s,
        // and 1 again after 2.6 s in total.
        Assert.Equal(1f, rig.Scrollbar.value);
        rig.Frames(0.5f + 0.6f);
        Assert.InRange(rig.Scrollbar.value, 0.45f, 0.55f);
        rig.Frames(0.7f);
        Assert.Equal(0f, rig.Scrollbar.value);
        rig.Frames(0.8f);
        Assert.Equal(1f, rig.Scrollbar.value);
    }

    [Fact]
    public void ThePanelHidesWhenTheHoveredElementIsDisabledOrDeactivated()
    {
        using var rig = new TooltipRig();
        var element = rig.Element("{'TooltipText':'Hello','ShowWithoutDelay':true}");
        TooltipRig.Hover(element);
        rig.Frames(0.5f);
        // Disabling the element component, and later deactivating its GameObject, each hide the
        // panel within 0.25 s.
        element.enabled = false;
        rig.Frames(0.25f);
        Assert.False(rig.Panel.gameObject.activeSelf);
        element.enabled = true;
        TooltipRig.Hover(element);
        rig.Frames(0.5f);
        element.gameObject.SetActive(false);
        rig.Frames(0.25f);
        Assert.False(rig.Panel.gameObject.activeSelf);
    }

    [Fact]
    public void LeavingTheShownElementFadesThePanelOutAndLeavingAnotherDoesNot()
    {
        using var rig = new TooltipRig();
        var first = rig.Element("{'TooltipText':'First','ShowWithoutDelay':true}");
        var second = rig.Element("{'TooltipText':'Second','ShowWithoutDelay':true}");
        TooltipRig.Hover(first);
        TooltipRig.Hover(second);
        rig.Frames(0.5f);
        // Leaving an element that is not the one shown keeps alpha at 1. Leaving the shown one
        // halves alpha in 0.1 s and deactivates the panel by 0.2 s.
        TooltipRig.Leave(first);
        rig.Frames(0.1f);
        Assert.Equal(1f, rig.Group.alpha);
        TooltipRig.Leave(second);
        rig.Frames(0.1f);
        Assert.Equal(0.5f, rig.Group.alpha, 0.01f);
        rig.Frames(0.1f);
        Assert.False(rig.Panel.gameObject.activeSelf);
    }

    [Fact]
    public void TryUpdateIfActiveRefreshesTheHoveredShownTooltipAndResetTooltipAnyway()
    {
        using var rig = new TooltipRig();
        var element = rig.Element("{'TooltipText':'Hello','ShowWithoutDelay':true}");
        TooltipRig.Hover(element);
        rig.Frames(0.5f);
        element.SetLocalizadTooltipText("Changed");
        // While the element is hovered and shown, TryUpdateIfActive rebuilds the text at once.
        element.TryUpdateIfActive();
        Assert.Equal(new[] { "Changed" }, rig.Texts());
        element.OnPointerExit(null);
        element.SetLocalizadTooltipText("Later");
        // After OnPointerExit, the same call changes nothing and the fade-out carries on to half
        // alpha.
        element.TryUpdateIfActive();
        rig.Frames(0.1f);
        Assert.Equal(new[] { "Changed" }, rig.Texts());
        Assert.Equal(0.5f, rig.Group.alpha, 0.01f);
        // ResetTooltip applies the new text anyway and brings the panel back to full alpha within
        // 0.35 s.
        element.ResetTooltip();
        Assert.Equal(new[] { "Later" }, rig.Texts());
        rig.Frames(0.35f);
        Assert.Equal(1f, rig.Group.alpha);
    }
}
