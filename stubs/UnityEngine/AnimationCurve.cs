// Stand-in for the Unity engine's animation math: AnimationCurve, Keyframe and WrapMode.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum WrapMode
    {
        Once = 1,
        Loop = 2,
        PingPong = 4,
        Default = 0,
        ClampForever = 8,
        Clamp = 1,
    }

    /// <summary>
    /// Unity's Keyframe also has weights (inWeight, outWeight, weightedMode); this one has none.
    /// </summary>
    public struct Keyframe
    {
        public float time { get; set; }
        public float value { get; set; }
        public float inTangent { get; set; }
        public float outTangent { get; set; }

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
            inTangent = 0f;
            outTangent = 0f;
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    /// <summary>
    /// Unlike Unity's AnimationCurve, this one has no AddKey, RemoveKey, MoveKey, indexer,
    /// EaseInOut or Constant: keys change only through the keys property.
    /// </summary>
    public class AnimationCurve
    {
        readonly List<Keyframe> m_Keys = new List<Keyframe>();

        public WrapMode preWrapMode { get; set; } = WrapMode.ClampForever;
        public WrapMode postWrapMode { get; set; } = WrapMode.ClampForever;

        public AnimationCurve() { }

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys
        {
            get => m_Keys.ToArray();
            set
            {
                m_Keys.Clear();
                if (value == null) return;
                m_Keys.AddRange(value.OrderBy(k => k.time));
            }
        }

        public int length => m_Keys.Count;

        public float Evaluate(float time)
        {
            int count = m_Keys.Count;
            if (count == 0) return 0f;
            Keyframe first = m_Keys[0], last = m_Keys[count - 1];
            if (count == 1) return first.value;
            float span = last.time - first.time;
            if (time < first.time)
            {
                if (span <= 0f) return first.value;
                if (preWrapMode == WrapMode.Loop) time = first.time + Mathf.Repeat(time - first.time, span);
                else if (preWrapMode == WrapMode.PingPong) time = first.time + Mathf.PingPong(time - first.time, span);
                else return first.value;
            }
            else if (time > last.time)
            {
                if (span <= 0f) return last.value;
                if (postWrapMode == WrapMode.Loop) time = first.time + Mathf.Repeat(time - first.time, span);
                else if (postWrapMode == WrapMode.PingPong) time = first.time + Mathf.PingPong(time - first.time, span);
                else return last.value;
            }

            int lo = 0, hi = count - 1;
            while (hi - lo > 1)
            {
                int mid = (lo + hi) / 2;
                if (m_Keys[mid].time <= time) lo = mid; else hi = mid;
            }
            Keyframe k0 = m_Keys[lo], k1 = m_Keys[hi];
            if (time >= k1.time) return k1.value;
            if (time <= k0.time) return k0.value;
            float dt = k1.time - k0.time;
            float m0 = k0.outTangent, m1 = k1.inTangent;
            if (float.IsInfinity(m0) || float.IsInfinity(m1) || float.IsNaN(m0) || float.IsNaN(m1)) return k0.value;
            float s = (time - k0.time) / dt;
            float s2 = s * s, s3 = s2 * s;
            float h00 = 2f * s3 - 3f * s2 + 1f;
            float h10 = s3 - 2f * s2 + s;
            float h01 = -2f * s3 + 3f * s2;
            float h11 = s3 - s2;
            return h00 * k0.value + h10 * dt * m0 + h01 * k1.value + h11 * dt * m1;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }
    }
}
