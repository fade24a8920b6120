// Stand-in for LeanTween (LeanTween, global namespace): linear value, canvas-alpha and delayed-call tweens advanced once per frame by the core's frame loop, with ids, delays, unscaled time, cancel and completion callbacks. Plain stand-in, not the product.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class LeanTween
{
    static readonly List<LTDescr> Tweens = new List<LTDescr>();
    static int LastId;

    /// <summary>
    /// Tweens advance on the host's frame event, hooked when LeanTween is first used, not from a
    /// LeanTween GameObject's Update as in LeanTween.
    /// </summary>
    static LeanTween()
    {
        Host.FrameUpdate += Update;
    }

    public static void reset() => Tweens.Clear();

    public static bool isTweening(int uniqueId) => Tweens.Any(tween => tween.id == uniqueId);

    public static void cancel(int uniqueId) => Tweens.RemoveAll(tween => tween.id == uniqueId);

    public static LTDescr alphaCanvas(CanvasGroup canvasGroup, float to, float time)
    {
        return Push(new LTDescr(canvasGroup.gameObject, time, to, tween => tween.From = canvasGroup.alpha, value => canvasGroup.alpha = value));
    }

    public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time)
    {
        var tween = new LTDescr(gameObject, time, to, null, callOnUpdate);
        tween.From = from;
        return Push(tween);
    }

    public static LTDescr delayedCall(float delayTime, Action callback) => delayedCall(null, delayTime, callback);

    public static LTDescr delayedCall(GameObject gameObject, float delayTime, Action callback)
    {
        return Push(new LTDescr(gameObject, 0f, 0f, null, null).setDelay(delayTime).setOnComplete(callback));
    }

    static LTDescr Push(LTDescr tween)
    {
        // Ids here are consecutive numbers from 1, unlike LeanTween, whose ids pack a pooled slot
        // index with a reuse counter.
        tween.id = ++LastId;
        Tweens.Add(tween);
        return tween;
    }

    // LeanTween's update: a tween waits out its delay, then advances; the finished ones are removed before their callbacks run, and a tween whose object is gone ends without them.
    static void Update()
    {
        var finished = new List<LTDescr>();
        foreach (var tween in Tweens.ToList())
        {
            if (Tweens.Contains(tween) && tween.Advance())
            {
                finished.Add(tween);
            }
        }
        foreach (var tween in finished)
        {
            if (!Tweens.Remove(tween) || !tween.TargetAlive)
            {
                continue;
            }
            try
            {
                tween.OnComplete?.Invoke();
            }
            catch (Exception exception)
            {
                Debug.LogException(exception, null);
            }
        }
    }
}

public class LTDescr
{
    readonly GameObject Target;
    readonly bool HasTarget;
    readonly float Time;
    readonly float To;
    readonly Action<LTDescr> Init;
    readonly Action<float> OnUpdate;
    internal float From;
    internal Action OnComplete;
    float Delay;
    float Passed;
    bool IgnoreTimeScale;
    bool Initialized;

    internal LTDescr(GameObject target, float time, float to, Action<LTDescr> init, Action<float> onUpdate)
    {
        Target = target;
        HasTarget = target is not null;
        Time = time;
        To = to;
        Init = init;
        OnUpdate = onUpdate;
    }

    public int id { get; internal set; }

    internal bool TargetAlive => !HasTarget || Target;

    public LTDescr setDelay(float delay)
    {
        Delay = delay;
        return this;
    }

    public LTDescr setIgnoreTimeScale(bool useUnScaledTime)
    {
        IgnoreTimeScale = useUnScaledTime;
        return this;
    }

    public LTDescr setOnComplete(Action onComplete)
    {
        OnComplete = onComplete;
        return this;
    }

    // One frame of the tween; true when it is finished (or its object is gone).
    internal bool Advance()
    {
        float dt = IgnoreTimeScale ? UnityEngine.Time.unscaledDeltaTime : UnityEngine.Time.deltaTime;
        if (Delay > 0f)
        {
            Delay -= dt;
            return false;
        }
        if (!TargetAlive)
        {
            return true;
        }
        if (!Initialized)
        {
            Initialized = true;
            Init?.Invoke(this);
        }
        Passed = Mathf.Clamp(Passed + dt, 0f, Time);
        float ratio = Time > 0f ? Passed / Time : 1f;
        try
        {
            OnUpdate?.Invoke(From + (To - From) * ratio);
        }
        catch (Exception exception)
        {
            Debug.LogException(exception, null);
        }
        return ratio >= 1f;
    }
}
