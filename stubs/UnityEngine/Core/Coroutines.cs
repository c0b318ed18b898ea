// Stand-in for the engine (not the engine): Core. Only what the game calls.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { Frame, Seconds, EndOfFrame, Routine }
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal Wait kind;
        internal int frame;
        internal double until;
        internal Coroutine waitFor;
        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }
        internal bool Due()
        {
            if (Time.frameCount < frame) return false;
            switch (kind)
            {
                case Wait.Frame: return true;
                case Wait.Seconds: return Time.now >= until - 1e-6;
                default: return false;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>
    /// This stub waits on the same clock as WaitForSeconds, while Unity counts this wait in
    /// unscaled real time.
    /// </summary>
    public class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float waitTime;
        public WaitForSecondsRealtime(float time) { waitTime = time; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
}
