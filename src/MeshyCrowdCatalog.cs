/*
 * Asset holding a serializable list of crowd entries, each pairing a name with a model and
 * material.
 */
using System;
using UnityEngine;

namespace RalbeLor
{
    public sealed class MeshyCrowdCatalog : ScriptableObject
    {
        [Serializable]
        public sealed class Entry
        {
            public string Name;
            public GameObject Model;
            public Material Material;
        }

        public Entry[] Entries;
    }
}
