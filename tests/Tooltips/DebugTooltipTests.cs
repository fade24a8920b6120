/*
 * Tests the debug tooltip. With DebugTooltipActive in the rig's defaults and a
 * VMDebugTooltipManager in the scene, hovering an object that carries a VMDebugInspectable
 * component writes the component's full type name and the members of its VMDebugInspectField
 * values into the debug text. InspectedUnit has one marked object field and one unmarked field,
 * InspectedChest has a string field and a null one, and UnitStats gives two fields and a property.
 */
using UnityEngine;
using Xunit;

namespace IXRANEX.Tests;

[VMDebugInspectable]
public class InspectedUnit : MonoBehaviour
{
    [VMDebugInspectField] public UnitStats Stats = new UnitStats();
    /// <summary>
    /// Not marked, so its value must not appear in the debug text.
    /// </summary>
    public int NotInspected = 1;
}

[VMDebugInspectable]
public class InspectedChest : MonoBehaviour
{
    [VMDebugInspectField] public string Label = "Oak";
    /// <summary>
    /// Left null; the expected text shows nothing for it.
    /// </summary>
    [VMDebugInspectField] public UnitStats Guard;
}

public class UnitStats
{
    public int Health = 5;
    public int Armour = 2;
    /// <summary>
    /// A read-only property, listed after the two fields in the expected text.
    /// </summary>
    public string Name => "Orc";
}

[Collection("Unity")]
public class DebugTooltipTests
{
    [Fact]
    public void HoveringAnInspectableObjectWritesItsInspectedFieldsIntoTheDebugText()
    {
        GameObject unit = null;
        // The rig runs this while its scene is still inactive, so these components start together
        // with the tooltip managers.
        using var rig = new TooltipRig("'DebugTooltipActive':true", scene =>
        {
            unit = TooltipRig.Ui(scene, "Unit").gameObject;
            unit.AddComponent<InspectedUnit>();
            TooltipRig.Ui(scene, "Debug Tooltips").gameObject.AddComponent<VMDebugTooltipManager>();
        });
        // A VMTooltip is expected on the inspectable unit but not on the canvas.
        Assert.NotNull(unit.GetComponent<VMTooltip>());
        Assert.Null(rig.Canvas.GetComponent<VMTooltip>());
        TooltipRig.Hover(unit.transform);
        Assert.True(rig.DebugText.gameObject.activeSelf);
        // After the header and the full type name, each member is written as its name, a colon and
        // three spaces, then its value.
        Assert.Equal("DEBUG:\n\nIXRANEX.Tests.InspectedUnit\n\nHealth:   5\nArmour:   2\nName:   Orc", rig.DebugText.text);
    }

    [Fact]
    public void APlainTooltipAfterADebugHoverIsSizedForItsOwnText()
    {
        GameObject unit = null;
        using var rig = new TooltipRig("'DebugTooltipActive':true", scene =>
        {
            unit = TooltipRig.Ui(scene, "Unit").gameObject;
            unit.AddComponent<InspectedUnit>();
            TooltipRig.Ui(scene, "Debug Tooltips").gameObject.AddComponent<VMDebugTooltipManager>();
        });
        var torch = rig.Element("{'TooltipText':'Torch'}");
        TooltipRig.Hover(unit.transform);
        // 0.8 s is sixteen 0.05 s frames of the rig, each followed by a layout rebuild.
        rig.Frames(0.8f);
        TooltipRig.Leave(unit.transform);
        TooltipRig.Hover(torch);
        rig.Frames(0.8f);
        Assert.Equal(new[] { "Torch" }, rig.Texts());
        // The panel must be sized for the one-word text, so nothing is kept from the larger debug
        // text shown before.
        Assert.Equal(new Vector2(72, 44), rig.Panel.rect.size);
    }

    [Fact]
    public void HoveringReadsAStringFieldAndSkipsANullOne()
    {
        GameObject chest = null;
        using var rig = new TooltipRig("'DebugTooltipActive':true", scene =>
        {
            chest = TooltipRig.Ui(scene, "Chest").gameObject;
            chest.AddComponent<InspectedChest>();
            TooltipRig.Ui(scene, "Debug Tooltips").gameObject.AddComponent<VMDebugTooltipManager>();
        });
        TooltipRig.Hover(chest.transform);
        // The string value itself is inspected, so its Length of 3 ends the text, and the null
        // Guard adds no line after it.
        Assert.EndsWith("\nLength:   3", rig.DebugText.text);
    }
}
