// Stand-in for the engine (not the engine): animation and playables. Only what the game calls.
// Nothing is posed here (no renderer): animators and graphs keep their settings and move no bone.
using System;
using System.Text;
using UnityEngine.Playables;

namespace UnityEngine
{
    public enum AnimatorCullingMode { AlwaysAnimate = 0 }

    public enum HumanBodyBones
    {
        Hips = 0, LeftUpperLeg = 1, RightUpperLeg = 2, LeftLowerLeg = 3, RightLowerLeg = 4, LeftFoot = 5, RightFoot = 6,
        Spine = 7, Chest = 8, Neck = 9, Head = 10, LeftUpperArm = 13, RightUpperArm = 14, LeftLowerArm = 15,
        RightLowerArm = 16, LeftHand = 17, RightHand = 18, UpperChest = 54
    }

    public class RuntimeAnimatorController : Object { }

    // Built only by the engine's model importer, which is not here: no avatar exists in the stand-in.
    public class Avatar : Object
    {
        Avatar() { }
        public bool isValid => false;
        public bool isHuman => false;
    }

    public class Animator : Behaviour
    {
        public Avatar avatar { get; set; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public bool applyRootMotion { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }
        public bool isHuman => avatar != null && avatar.isHuman;
        // Bones are mapped only by a humanoid avatar; without one there is none to return.
        public Transform GetBoneTransform(HumanBodyBones humanBoneId) => null;
        public void Play(string stateName, int layer, float normalizedTime) { }
        public void CrossFade(string stateName, float normalizedTransitionDuration) { }

        // CRC-32 of the UTF-8 name.
        public static int StringToHash(string name)
        {
            uint crc = ~0u;
            foreach (byte b in Encoding.UTF8.GetBytes(name))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320u & (0u - (crc & 1u)));
            }
            return (int)~crc;
        }
    }
}

namespace UnityEngine.Playables
{
    public enum DirectorUpdateMode { Manual = 3 }

    public struct PlayableGraph
    {
        internal sealed class State { public DirectorUpdateMode mode; public bool playing, destroyed; }
        internal State state;
        public static PlayableGraph Create(string name) => new PlayableGraph { state = new State() };
        public bool IsValid() => state != null && !state.destroyed;
        internal State Valid() => IsValid() ? state : throw new InvalidOperationException("This PlayableGraph is invalid");
        public void Destroy() => Valid().destroyed = true;
        public void SetTimeUpdateMode(DirectorUpdateMode value) => Valid().mode = value;
        public void Play() => Valid().playing = true;
        public void Evaluate(float deltaTime) => Valid();
    }
}

namespace UnityEngine.Animations
{
    public struct AnimatorControllerPlayable
    {
        PlayableGraph graph;
        public static AnimatorControllerPlayable Create(PlayableGraph graph, RuntimeAnimatorController controller)
        {
            graph.Valid();
            return new AnimatorControllerPlayable { graph = graph };
        }
        public void Play(int stateNameHash, int layer, float normalizedTime) => graph.Valid();
        public void CrossFade(int stateNameHash, float normalizedTransitionDuration, int layer, float normalizedTimeOffset) => graph.Valid();
    }

    public struct AnimationPlayableOutput
    {
        PlayableGraph graph;
        public static AnimationPlayableOutput Create(PlayableGraph graph, string name, Animator target)
        {
            graph.Valid();
            return new AnimationPlayableOutput { graph = graph };
        }
        public void SetSourcePlayable(AnimatorControllerPlayable value) => graph.Valid();
    }
}
