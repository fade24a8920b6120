/*
 * Builds a scene for each tooltip test: a camera, a VMUIManager whose VMDefaults come from the
 * caller's JSON fragment, and a 1920 x 1080 canvas. The canvas holds a tooltip panel with
 * VMFadePanel and VMTooltipManager, a scroll view, a scrollbar, and a padded content that holds a
 * template text and a debug text. Components are configured by overwriting their serialized fields
 * from single-quoted JSON, with references written as instance IDs. Frames, Hover and Leave then
 * drive time and pointer events, and Dispose destroys the scene and resets LeanTween.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace IXRANEX.Tests;

// A scene as a game builds it: camera, VMUIManager, Canvas + CanvasScaler holding the tooltip panel (fade panel, scroll view, scrollbar, content, texts).
internal sealed class TooltipRig : IDisposable
{
    public readonly GameObject Scene = new GameObject("Scene");
    public readonly CanvasGroup Group;
    public readonly RectTransform Panel, Content, Canvas;
    public readonly TextMeshProUGUI DebugText;
    public readonly Scrollbar Scrollbar;

    public TooltipRig(string defaults = "", Action<GameObject> addToScene = null)
    {
        // Clears tweens left by an earlier test, so none of them keeps running on here.
        LeanTween.reset();
        Host.SetScreenSize(1920, 1080);
        Host.SetMousePosition(new Vector3(100, 500, 0));
        // Kept inactive until every reference is set, so no component starts up while half of it
        // is wired.
        Scene.SetActive(false);
        var camera = new GameObject("Camera").AddComponent<Camera>();
        camera.transform.SetParent(Scene.transform);
        // defaults is spliced inside the VMDefaults braces, so it must be bare members such as
        // 'PanelFadeInTime':0.4.
        Load(Ui(Scene, "UI").gameObject.AddComponent<VMUIManager>(), "{'Camera':" + Ref(camera) + ",'VMDefaults':{" + defaults + "}}");
        Canvas = Ui(Scene, "Canvas");
        Canvas.gameObject.AddComponent<CanvasScaler>();
        Load(Canvas, "{'m_SizeDelta':{'x':1920,'y':1080}}");
        Panel = Ui(Canvas.gameObject, "Tooltip");
        var fade = Panel.gameObject.AddComponent<VMFadePanel>();
        var manager = Panel.gameObject.AddComponent<VMTooltipManager>();
        Load(Panel.gameObject.AddComponent<VerticalLayoutGroup>(), "{'m_ChildControlWidth':false,'m_ChildControlHeight':false}");
        // Fit mode 2 is PreferredSize on both axes, so the panel takes the size its layout asks
        // for.
        Load(Panel.gameObject.AddComponent<ContentSizeFitter>(), "{'m_HorizontalFit':2,'m_VerticalFit':2}");
        Load(Panel, "{'m_Pivot':{'x':0,'y':1}}");
        var scrollView = Ui(Panel.gameObject, "Scroll View");
        Scrollbar = Ui(scrollView.gameObject, "Scrollbar").gameObject.AddComponent<Scrollbar>();
        Scrollbar.gameObject.AddComponent<CanvasGroup>();
        Content = Ui(scrollView.gameObject, "Content");
        var layout = Content.gameObject.AddComponent<VerticalLayoutGroup>();
        // 10 px padding on every side, which is included in the measured panel size.
        Load(layout, "{'m_Padding':{'m_Left':10,'m_Right':10,'m_Top':10,'m_Bottom':10},'m_ChildControlWidth':false}");
        Load(Content.gameObject.AddComponent<ContentSizeFitter>(), "{'m_VerticalFit':2}");
        var template = Text("Text");
        DebugText = Text("Debug");
        Group = Panel.GetComponent<CanvasGroup>();
        Load(fade, "{'canvasGroup':" + Ref(Group) + "}");
        Load(manager, "{'TooltipText':" + Ref(template) + ",'VMDebugTooltipText':" + Ref(DebugText) + ",'PanelRect':" + Ref(Panel)
            + ",'ScrollViewRect':" + Ref(scrollView) + ",'ContentVerticalLayoutGroup':" + Ref(layout) + ",'VerticalScrollbar':" + Ref(Scrollbar) + "}");
        // Runs while the scene is inactive, so anything added here starts together with the rest
        // when the scene is activated.
        addToScene?.Invoke(Scene);
        Scene.SetActive(true);
    }

    /// <summary>
    /// Single quotes are turned into double ones so the JSON can be written inline; only the fields
    /// named in it are overwritten.
    /// </summary>
    public static void Load(UnityEngine.Object target, string json) => JsonUtility.FromJsonOverwrite(json.Replace('\'', '"'), target);

    /// <summary>
    /// A UnityEngine.Object field is written as its instance ID, which FromJsonOverwrite resolves
    /// back to the object.
    /// </summary>
    static string Ref(UnityEngine.Object target) => "{'instanceID':" + target.GetInstanceID() + "}";

    public static RectTransform Ui(GameObject parent, string name)
    {
        var gameObject = new GameObject(name, typeof(RectTransform));
        // false keeps the local position, rotation and scale as created instead of preserving
        // world values.
        gameObject.transform.SetParent(parent.transform, false);
        return (RectTransform)gameObject.transform;
    }

    TextMeshProUGUI Text(string name)
    {
        var text = Ui(Content.gameObject, name).gameObject.AddComponent<TextMeshProUGUI>();
        Load(text, "{'m_fontSize':20}");
        return text;
    }

    public VMTooltip Element(string json = "{}")
    {
        var tooltip = Ui(Canvas.gameObject, "Element").gameObject.AddComponent<VMTooltip>();
        Load(tooltip, json);
        return tooltip;
    }

    public VMFadePanel FadePanel(string json)
    {
        var panel = Ui(Canvas.gameObject, "Panel").gameObject;
        // The panel starts inactive, so the fade tests see Show activate it.
        panel.SetActive(false);
        var fade = panel.AddComponent<VMFadePanel>();
        Load(fade, "{'canvasGroup':" + Ref(panel.GetComponent<CanvasGroup>()) + "}");
        Load(fade, json);
        return fade;
    }

    // The pointer enters: the event system calls every IPointerEnterHandler of the object.
    public static void Hover(Component element)
    {
        foreach (var handler in element.GetComponents<IPointerEnterHandler>())
        {
            // A new event object is passed for each handler; it carries no pointer position.
            handler.OnPointerEnter(new PointerEventData());
        }
    }

    // The pointer leaves: the event system calls every IPointerExitHandler of the object.
    public static void Leave(Component element)
    {
        foreach (var handler in element.GetComponents<IPointerExitHandler>())
        {
            handler.OnPointerExit(new PointerEventData());
        }
    }

    // Frames, each followed by the canvas's layout pass (Unity's; the stand-in leaves it to the host).
    public void Frames(float seconds)
    {
        // Steps of 0.05 s. The 0.001 margin keeps float drift from adding a frame, so 0.2 plays 4
        // frames, not 5.
        for (float played = 0; played < seconds - 0.001f; played += 0.05f)
        {
            Host.PlayFrame(0.05f);
            // The rebuild after each frame lets size and position checks see the panel's final
            // layout.
            LayoutRebuilder.ForceRebuildLayoutImmediate(Panel);
        }
    }

    /// <summary>
    /// Moves the mouse, plays one frame and returns where the panel ended up.
    /// </summary>
    public Vector3 PlaceAt(float x, float y)
    {
        Host.SetMousePosition(new Vector3(x, y, 0));
        Frames(0.05f);
        return Panel.position;
    }

    /// <summary>
    /// GetComponentsInChildren skips inactive objects by default, so a hidden debug text is left
    /// out.
    /// </summary>
    public string[] Texts() => Array.ConvertAll(Content.GetComponentsInChildren<TextMeshProUGUI>(), text => text.text);

    public void Dispose()
    {
        UnityEngine.Object.DestroyImmediate(Scene);
        // Reset again after the scene is destroyed, so tweens on destroyed objects do not reach
        // the next test.
        LeanTween.reset();
    }
}
