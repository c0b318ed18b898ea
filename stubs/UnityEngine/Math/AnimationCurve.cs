// Stand-in for the engine (not the engine): maths. Only what the game calls.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        readonly float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    // Kept as set (a line renderer's width curve here); nothing draws it.
    [Serializable]
    public class AnimationCurve
    {
        readonly Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
    }
}
