/*
 * Declares data types for the rendezvous layer: two JSON node types with no members of their own,
 * a metadata dictionary keyed by string, and a delta record of type, value and parameters.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

namespace Rendavio.Online.RendezVous
{
    public sealed class ContentProfile : JSONClass
    {
    }

    public sealed class ContentProfiles : JSONClass
    {
    }

    [Serializable]
    public sealed class MetaDataCollection : Dictionary<string, object>
    {
        /// <summary>
        /// Starts with a copy of the entries of other.
        /// </summary>
        public MetaDataCollection(Dictionary<string, object> other) : base(other)
        {
        }

        public MetaDataCollection()
        {
        }
    }

    public sealed class DungeonFinishedDelta
    {
        public string Type;
        public int Value;
        public string Parameters;
    }
}
