// Stand-in for UnityEngine.AnimationCurve and Keyframe (Unity engine, kept beside the UI stand-ins): keys in time order, evaluated with Hermite segments and clamped outside the keys. Plain stand-in, not the product; no wrap modes or weighted tangents.
using System;

namespace UnityEngine
{
    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] Keyframe[] m_Curve = Array.Empty<Keyframe>();

        public AnimationCurve()
        {
        }

        /// <summary>For the host (src does not call it): a curve through the given keys, which must be in time order.</summary>
        public AnimationCurve(params Keyframe[] keys)
        {
            m_Curve = keys ?? Array.Empty<Keyframe>();
        }

        public float Evaluate(float time)
        {
            var keys = m_Curve;
            if (keys == null || keys.Length == 0)
            {
                return 0f;
            }
            if (time <= keys[0].m_Time)
            {
                return keys[0].m_Value;
            }
            var last = keys[keys.Length - 1];
            if (time >= last.m_Time)
            {
                return last.m_Value;
            }
            int i = 0;
            while (time >= keys[i + 1].m_Time)
            {
                i++;
            }
            var from = keys[i];
            var to = keys[i + 1];
            if (float.IsInfinity(from.m_OutTangent) || float.IsInfinity(to.m_InTangent))
            {
                return from.m_Value;
            }
            float dt = to.m_Time - from.m_Time;
            float s = (time - from.m_Time) / dt;
            float s2 = s * s;
            float s3 = s2 * s;
            return (2 * s3 - 3 * s2 + 1) * from.m_Value + (s3 - 2 * s2 + s) * dt * from.m_OutTangent
                + (-2 * s3 + 3 * s2) * to.m_Value + (s3 - s2) * dt * to.m_InTangent;
        }
    }

    [Serializable]
    public struct Keyframe
    {
        [SerializeField] internal float m_Time;
        [SerializeField] internal float m_Value;
        [SerializeField] internal float m_InTangent;
        [SerializeField] internal float m_OutTangent;

        /// <summary>For the host (src does not call it): a key with the given tangents (slopes).</summary>
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            m_Time = time;
            m_Value = value;
            m_InTangent = inTangent;
            m_OutTangent = outTangent;
        }
    }
}
