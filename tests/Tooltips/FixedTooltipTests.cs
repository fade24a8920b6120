/*
 * Tests fixed tooltips in FixedTooltipScene. A pointer enter shows a tooltip in the controller's
 * basic view, parented to its element after a frame, or shows a nestable one in its own view under
 * the element, and an exit moves the views back to their roots. Further tests cover cursor and
 * world tooltips that follow the mouse or a world object and stay on screen, a tooltip with no
 * content prefab, the order in which a side is chosen, and the horizontal shift that keeps a view
 * inside a canvas scaled by 2. At compares screen positions in pixels.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static IXRANEX.Tests.FixedTooltipScene;

namespace IXRANEX.Tests
{
    // Texts are 20 points: 10 px a character, 24 px a line. Elements are 100 x 40; TooltipOffset is 10.
    [Collection("Unity")]
    public class FixedTooltipTests
    {
        /// <summary>
        /// Field names of the descriptive content, in the order the Shown arrays below list them.
        /// </summary>
        private static readonly string[] Fields = { "Text", "Header", "AdditionalInfo", "Description" };

        [Fact]
        public void PointerShowsTheTooltipOnItsTargetAndANestableOneInItsOwnView()
        {
            using var scene = new FixedTooltipScene(nesting: true);
            var button = scene.Tooltip<VMFixedTooltip>("Button", scene.Canvas, 0.5f, 0.5f, 0, 0, "");
            var icon = scene.Tooltip<VMDescriptiveFixedTooltip>("Icon", button.transform, 1, 0.5f, 0, 0,
                "'Text':'Title','Header':'Head','AdditionalInfo':'More','TooltipIsNestable':true");
            int shown = 0, hidden = 0, closed = 0;
            button.SetActions(() => shown++, () => hidden++);
            scene.Controller.TooltipHidden += () => closed++;
            // With AllowShow false, nothing is shown even after a frame.
            button.AllowShow = false;
            Enter(button);
            Assert.False(scene.View.gameObject.activeSelf);

            button.AllowShow = true;
            button.SetText("Hi NAME");
            button.ReplaceText("NAME", "Bob");
            button.OnPointerEnter(new PointerEventData());
            // The enter alone shows nothing; the view appears only once the next frame has played.
            Assert.False(scene.View.gameObject.activeSelf);
            Host.PlayFrame();
            Assert.Same(button.transform, scene.View.transform.parent);
            Assert.Equal("Hi Bob", Shown(button.Content(), "Text"));
            // Six characters at 10 px wide and one 24 px line.
            Assert.Equal(new Vector2(60, 24), scene.View.RectTransform.sizeDelta);
            At(400, 330, scene.View); // its bottom TooltipOffset above the button's top (320)

            Enter(icon);
            var iconView = Assert.IsType<VMNestableTooltipView>(icon.Tooltip);
            Assert.Same(icon.transform, iconView.transform.parent);
            Assert.True(scene.View.gameObject.activeInHierarchy);
            // The icon is anchored at the button's right edge (x 450), so its view is centred
            // there, at the same height as the button's view.
            At(450, 330, iconView);
            var content = icon.Content<VMDescriptiveTooltipContent>();
            // Description was never set, so its field is hidden and Shown returns null.
            Assert.Equal(new[] { "Title", "Head", "More", null }, Fields.Select(field => Shown(content, field)));
            Assert.False(content.ShouldDecorSeparatorBeVisible());
            content.Setup().SetTitle("T").SetHeader("H").SetDescription("D");
            Assert.Equal(new[] { "T", "H", null, "D" }, Fields.Select(field => Shown(content, field)));
            // The separator is expected visible once a description is set, and not before, when
            // only title, header and additional info were set.
            Assert.True(content.ShouldDecorSeparatorBeVisible());
            // SetAdditionalInfo returns the content, so Shown can read it directly.
            Assert.Equal("I", Shown(content.SetAdditionalInfo("I"), "AdditionalInfo"));

            icon.OnPointerExit(new PointerEventData());
            Assert.False(iconView.gameObject.activeSelf);
            // On exit the nestable view goes back under NestableRoot, and the button's content
            // stays in the basic view.
            Assert.Same(scene.NestableRoot, iconView.transform.parent);
            Assert.Same(scene.View.transform, button.Content().transform.parent);
            // The controller's TooltipHidden has counted the icon's hide, while the button's own
            // hide action has not run yet.
            Assert.Equal((2, 0, 1), (shown, hidden, closed));

            button.OnPointerExit(new PointerEventData());
            Assert.False(scene.View.gameObject.activeSelf);
            Assert.Same(scene.Canvas, scene.View.transform.parent);
            Assert.Equal((2, 1, 2), (shown, hidden, closed));
            button.SetText("New");
            Enter(button);
            // After SetText("New"), the next show still displays "Hi Bob".
            Assert.Equal("Hi Bob", Shown(button.Content(), "Text"));
            button.OnPointerExit(new PointerEventData());
            // TooltipsEnabled is static; the scene's Dispose sets it back to true for the next
            // test.
            VMFixedTooltip.TooltipsEnabled = false;
            Enter(button);
            Assert.False(button.IsShown);
        }

        [Fact]
        public void CursorTooltipFollowsTheMouseAndWorldTooltipItsObjectOnScreen()
        {
            using var scene = new FixedTooltipScene();
            var crate = scene.WorldTooltip("Crate", "'Text':'Crate'");
            Host.SetMousePosition(new Vector3(720, 560, 0));
            // A world object has no RectTransform; its tooltip is shown in the basic view, which
            // stays on the canvas, and counts as a special tooltip.
            Enter(crate);
            Host.PlayFrame();
            Assert.True(scene.Controller.ShowingSpecialTooltip());
            Assert.Same(scene.Canvas, scene.View.transform.parent);
            Assert.Equal(new Vector2(1, 0.5f), scene.View.RectTransform.pivot);
            // Pivot (1, 0.5) puts the view's right edge TooltipOffset left of the mouse: 720 - 10
            // = 710.
            At(710, 560, scene.View); // no edge crossed: its default, on the left
            Host.SetMousePosition(new Vector3(780, 590, 0));
            Host.PlayFrame();
            Assert.Equal(Vector2.one, scene.View.RectTransform.pivot);
            // In the top-right corner the pivot becomes (1, 1): 780 - 10 and 590 - 10.
            At(770, 580, scene.View); // below left in the corner
            crate.OnPointerExit(new PointerEventData());
            // A pointer exit does not hide the cursor tooltip; HideTooltip with the Cursor type
            // does.
            Assert.True(scene.View.gameObject.activeSelf);
            crate.HideTooltip(ETooltipType.Cursor);
            Assert.False(scene.View.gameObject.activeSelf);

            scene.Controller.ToggleBlockSpecialTooltips(true);
            crate.ShowTooltip(crate.gameObject);
            // While special tooltips are blocked, ShowTooltip shows nothing.
            Assert.False(scene.Controller.ShowingSpecialTooltip());
            scene.Controller.ToggleBlockSpecialTooltips(false);
            crate.transform.position = new Vector3(1, 1, 0);
            crate.ShowTooltip(crate.gameObject);
            Host.PlayFrame();
            // At 60 px a unit from the screen centre (400, 300), the world point (1, 1) lands at
            // (460, 360).
            At(460, 360, scene.View); // camera at the origin, 60 px a unit
            crate.transform.position = new Vector3(7, 5, 0);
            Host.PlayFrame();
            // At 60 px a unit, (7, 5) would land at (820, 600), outside the 800 x 600 screen.
            At(775, 588, scene.View); // kept on screen
            crate.HideTooltip(ETooltipType.World);
            Assert.False(scene.Controller.ShowingSpecialTooltip() || scene.View.gameObject.activeSelf);
        }

        [Fact]
        public void ATooltipWithoutContentShowsItsEmptyView()
        {
            using var scene = new FixedTooltipScene();
            // Fields load after Inject sets the scene's prefab, so this instance ID of 0 sets
            // ContentPrefab to null.
            var bare = scene.Tooltip<VMFixedTooltip>("Bare", scene.Canvas, 0.5f, 0.5f, 0, 0, "'ContentPrefab':{'instanceID':0}");
            Enter(bare);
            Assert.True(bare.IsShown && scene.View.gameObject.activeSelf);
            Assert.False(bare.HaveContent);
        }

        [Fact]
        public void OrientationIsTopElseBottomElseTheTooltipsOwn()
        {
            using var scene = new FixedTooltipScene();
            var high = scene.Tooltip<VMFixedTooltip>("High", scene.Canvas, 0.5f, 1, 0, -30, "'Text':'Hello'");
            Enter(high);
            Assert.Equal(new Vector2(0.5f, 1), scene.View.RectTransform.pivot);
            // The element's centre is 30 below the top (y 570), so it spans 550..590. Pivot (0.5,
            // 1) hangs the view TooltipOffset below it: 550 - 10.
            At(400, 540, scene.View); // no room above the element (550..590), so below it
            high.OnPointerExit(new PointerEventData());

            // The escaped \n becomes a real line break when the JSON is read, giving 20 lines, or
            // 20 x 24 = 480 px.
            var lines = string.Join("\\n", Enumerable.Range(1, 20));
            var tall = scene.Tooltip<VMFixedTooltip>("Tall", scene.Canvas, 0.5f, 0, 0, 100, $"'Text':'{lines}','Orientation':3");
            Enter(tall);
            Host.PlayFrame();
            // The element spans x 350..450, so a view on its right starts at 450 + 10 = 460.
            At(460, 250, scene.View); // 480 high fits neither above nor below: on its right, lifted to 10 px above the bottom
            tall.OnPointerExit(new PointerEventData());

            // Written straight into the controller's serialized field, so the top is no longer
            // tried first.
            JsonUtility.FromJsonOverwrite("{\"FavorToolitpDisplayOnTop\":false}", scene.Controller);
            var left = scene.Tooltip<VMFixedTooltip>("Left", scene.Canvas, 0.5f, 0.5f, 0, 0, "'Text':'Hello','Orientation':4");
            Enter(left);
            // The element's left edge at 350, less TooltipOffset, gives 340.
            At(340, 300, scene.View); // its own orientation, as the top has room
        }

        [Fact]
        public void HorizontalOffsetKeepsTheTooltipInsideAScaledCanvas()
        {
            // The canvas is 400 x 300 at scale 2, so on screen the elements are 200 x 80 and
            // offsets are doubled.
            using var scene = new FixedTooltipScene(canvasScale: 2);
            var west = scene.Tooltip<VMFixedTooltip>("West", scene.Canvas, 0, 0.5f, 30, 0, "'Text':'0123456789'");
            Enter(west);
            At(120, 360, scene.View); // 200 px wide round x 60 would start at -40; shifted to start TooltipOffset (20 px) in
            // A further frame keeps the shifted position instead of moving the view again.
            Host.PlayFrame();
            At(120, 360, scene.View);
            west.OnPointerExit(new PointerEventData());

            var east = scene.Tooltip<VMFixedTooltip>("East", scene.Canvas, 1, 0.5f, -30, 0, "'Text':'0123456789'");
            Enter(east);
            // East's centre is at 800 - 60 = 740. A 200 px view centred there would pass 800, so
            // it ends at 780 instead, with its centre at 680.
            At(680, 360, scene.View); // ends 20 px before the right edge
        }
    }
}
