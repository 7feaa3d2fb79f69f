// Stand-in for the multiplayer service's property table (ExitGames.Client.Photon.Hashtable): a dictionary whose indexer gives null for a missing key.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get { return TryGetValue(key, out var value) ? value : null; }
            set { base[key] = value; }
        }

        internal void Merge(Hashtable changes)
        {
            if (changes == null) return;
            foreach (var kv in changes)
                if (kv.Value == null) Remove(kv.Key); else base[kv.Key] = kv.Value;
        }
    }
}
