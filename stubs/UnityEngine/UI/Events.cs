// Stand-in for the engine (not the engine): UnityEvent and UnityAction. Only what the game calls.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    // Listeners run in the order added; one listener throwing stops the rest, and the caller sees the exception.
    public class UnityEvent
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) { if (call != null) calls.Add(call); }
        public void Invoke() { foreach (var c in calls.ToArray()) c(); }
    }
}
