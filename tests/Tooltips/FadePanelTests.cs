/*
 * Tests VMFadePanel built by the rig's FadePanel helper. The tests cover fade timing from the
 * PanelFadeInTime and PanelFadeOutTime defaults, the repeating Hidden event against the one-shot
 * hide callback, delayed and instant shows, the raycast-blocking toggle, and two ways to stop a
 * fade. Frames plays 0.05 s steps, so midway through a fade the alpha is checked against 0.5
 * within 0.01.
 */
using UnityEngine;
using Xunit;

namespace IXRANEX.Tests;

[Collection("Unity")]
public class FadePanelTests
{
    [Fact]
    public void ShowFadesInOverTheFadeInTimeAndHideFadesOutDeactivatesAndTellsOnce()
    {
        using var rig = new TooltipRig("'PanelFadeInTime':0.4,'PanelFadeOutTime':0.2");
        var panel = rig.FadePanel("{'WithBlocksRaycastsToggle':true}");
        var group = panel.GetComponent<CanvasGroup>();
        int hidden = 0, once = 0;
        panel.Hidden += () => hidden++;
        panel.SetOnHideOnceCallback(() => once++);
        panel.Show();
        Assert.True(panel.gameObject.activeSelf);
        rig.Frames(0.2f);
        // After 0.2 s of a 0.4 s fade-in the alpha is about 0.5.
        Assert.Equal(0.5f, group.alpha, 0.01f);
        Assert.True(panel.IsDuringShowing());
        rig.Frames(0.2f);
        // Once the full 0.4 s has passed, the fade is over, and with WithBlocksRaycastsToggle set
        // the group blocks raycasts.
        Assert.Equal((1f, false, true), (group.alpha, panel.IsDuringShowing(), group.blocksRaycasts));
        panel.Hide();
        // Hide turns raycast blocking off at once, before any fade-out frame.
        Assert.False(group.blocksRaycasts);
        rig.Frames(0.1f);
        Assert.Equal(0.5f, group.alpha, 0.01f);
        Assert.True(panel.IsDuringHiding());
        rig.Frames(0.1f);
        Assert.False(panel.gameObject.activeSelf);
        // The 0.2 s fade-out has ended by deactivating the panel, raising Hidden once and running
        // the once-callback.
        Assert.Equal((1, 1), (hidden, once));
        panel.Hide();
        // Hiding an already hidden panel raises Hidden again, but the one-shot callback does not
        // run a second time.
        Assert.Equal((2, 1), (hidden, once));
    }

    [Fact]
    public void ShowWaitsOutItsDelayAndFadesOnlyTheRestOrNotAtAll()
    {
        using var rig = new TooltipRig("'PanelFadeInTime':0.4,'PanelFadeOutTime':0.4");
        var panel = rig.FadePanel("{}");
        var group = panel.GetComponent<CanvasGroup>();
        panel.Show(false, 0.3f);
        rig.Frames(0.3f);
        // The whole 0.3 s delay has passed and the alpha is still 0.
        Assert.Equal(0f, group.alpha);
        rig.Frames(0.5f);
        // 0.8 s covers the 0.3 s delay plus the 0.4 s fade.
        Assert.Equal(1f, group.alpha);
        panel.Hide();
        rig.Frames(0.2f);
        // Shown halfway through the 0.4 s fade-out (alpha about 0.5), the panel must reach full
        // alpha in 0.2 s, so only the rest of the fade-in is played.
        panel.Show();
        rig.Frames(0.2f);
        Assert.Equal(1f, group.alpha);
        panel.ForceHideImmediate();
        // With these arguments, full alpha is set at once and no fade runs.
        panel.Show(true, 0f, false);
        Assert.Equal((1f, false), (group.alpha, panel.IsDuringShowing()));
    }

    [Fact]
    public void DontDeactivateIfBlocksRaycastsDisabledKeepsTheHiddenPanelActive()
    {
        using var rig = new TooltipRig();
        var panel = rig.FadePanel("{'WithBlocksRaycastsToggle':true,'DontDeactivateIfBlocksRaycastsDisabled':true}");
        panel.Show(true, 0f, false);
        panel.Hide();
        rig.Frames(0.3f);
        // The fade-out ends at zero alpha, but this flag leaves the panel active.
        Assert.Equal((0f, true), (panel.GetComponent<CanvasGroup>().alpha, panel.gameObject.activeSelf));
    }

    [Fact]
    public void ForceHideImmediateAndCancelTweanStopTheFades()
    {
        using var rig = new TooltipRig();
        var panel = rig.FadePanel("{}");
        var group = panel.GetComponent<CanvasGroup>();
        int hidden = 0;
        panel.Hidden += () => hidden++;
        panel.Show();
        rig.Frames(0.1f);
        // Here CancelTwean returns false and the fade-in carries on, as the alpha check after the
        // next 0.2 s shows.
        Assert.False(panel.CancelTwean());
        rig.Frames(0.2f);
        Assert.Equal(0.5f, group.alpha, 0.01f);
        panel.Hide();
        rig.Frames(0.05f);
        // With true, CancelTwean stops the fade-out partway and returns true. Hidden is raised
        // once, and the panel stays active at the alpha it had reached.
        Assert.True(panel.CancelTwean(true));
        Assert.Equal((true, 1), (panel.gameObject.activeSelf, hidden));
        Assert.Equal(0.375f, group.alpha, 0.01f);
        panel.Hide();
        // ForceHideImmediate deactivates the panel and zeroes its alpha at once, and Hidden is
        // raised once more.
        panel.ForceHideImmediate();
        Assert.Equal((false, 0f, 2), (panel.gameObject.activeSelf, group.alpha, hidden));
    }
}
