// Stand-in for the engine (not the engine): animation and playables. Only what the game calls.
// Nothing is posed here (no renderer): animators and graphs keep their settings and move no bone.
using System;
using System.Text;
using UnityEngine.Playables;

namespace UnityEngine
{
    public enum AnimatorCullingMode { AlwaysAnimate }

    public enum HumanBodyBones
    {
        Hips, Spine, Chest, UpperChest, Neck, Head, LeftUpperLeg, RightUpperLeg, LeftLowerLeg, RightLowerLeg, LeftFoot, RightFoot,
        LeftUpperArm, RightUpperArm, LeftLowerArm, RightLowerArm, LeftHand, RightHand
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

        // A stable id per name (FNV-1a of its UTF-8 bytes); the game only hands it back to a playable.
        public static int StringToHash(string name)
        {
            uint h = 2166136261u;
            foreach (byte b in Encoding.UTF8.GetBytes(name)) h = (h ^ b) * 16777619u;
            return (int)h;
        }
    }
}

namespace UnityEngine.Playables
{
    public enum DirectorUpdateMode { Manual }

    public struct PlayableGraph
    {
        internal sealed class State { public DirectorUpdateMode mode; public bool playing, destroyed; }
        internal State state;
        public static PlayableGraph Create(string name) => new PlayableGraph { state = new State() };
        public bool IsValid() => state != null && !state.destroyed;
        internal State Valid() => IsValid() ? state : throw new InvalidOperationException("PlayableGraph: not created, or already destroyed");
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
