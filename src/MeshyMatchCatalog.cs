using System;
using UnityEngine;

namespace RalbeLor
{
    /// <summary>
    /// Stores asset entries so one scene can reuse the same
    /// models, animations and materials.
    /// </summary>
    public sealed class MeshyMatchCatalog : ScriptableObject
    {
        /// <summary>
        /// Without Serializable, Unity would neither save these entries in the asset nor show them
        /// in the Inspector.
        /// </summary>
        [Serializable]
        public sealed class Entry
        {
            public string Name;
            public GameObject Model;
            public RuntimeAnimatorController Controller;
            public Material Material;
            public Texture2D CyanBaseColor;
            public Texture2D AmberBaseColor;
            public Texture2D TeamMask;
            public float Height;
        }

        public Entry[] Entries;
    }
}
