// Stand-in for UnityEngine.LayerMask and Hash128.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        // Unity's built-in layers; the project's own layers (set in its editor settings, not here)
        // take the free user slots 8..31 in the order they are first named.
        static readonly Dictionary<string, int> layers = new Dictionary<string, int>
        { { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 } };

        int mask;
        public int value { get => mask; set => mask = value; }
        public static implicit operator int(LayerMask m) => m.mask;
        public static implicit operator LayerMask(int i) => new LayerMask { mask = i };

        public static int NameToLayer(string name)
        {
            if (string.IsNullOrEmpty(name)) return -1;
            lock (layers)
            {
                if (layers.TryGetValue(name, out int l)) return l;
                int next = 8;
                foreach (int v in layers.Values) if (v >= next) next = v + 1;
                if (next > 31) return -1;
                layers[name] = next;
                return next;
            }
        }
    }

    public struct Hash128 : System.IEquatable<Hash128>
    {
        readonly string hex;
        Hash128(string hex) { this.hex = hex; }

        // Unity reads up to 32 hex digits; the text is kept normalised so equal hashes compare equal.
        public static Hash128 Parse(string text)
        {
            string h = (text ?? "").Trim().ToLowerInvariant();
            if (h.Length > 32) h = h.Substring(0, 32);
            return new Hash128(h.PadLeft(32, '0'));
        }
        public bool Equals(Hash128 o) => hex == o.hex;
        public override bool Equals(object o) => o is Hash128 h && Equals(h);
        public override int GetHashCode() => hex?.GetHashCode() ?? 0;
        public override string ToString() => hex ?? new string('0', 32);
    }
}
