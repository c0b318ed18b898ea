// Stand-in for the engine (not the engine): maths. Only what the game calls.
using System;

namespace UnityEngine
{
    // A layer bit mask; the game only converts it to and from int.
    [Serializable]
    public struct LayerMask
    {
        int bits;
        public static implicit operator int(LayerMask m) => m.bits;
        public static implicit operator LayerMask(int i) => new LayerMask { bits = i };
    }
}
