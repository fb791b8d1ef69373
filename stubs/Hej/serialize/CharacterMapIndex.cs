// Plain stand-in for the core engine's CharacterMapIndex: only the members that src/ uses.
using System.Collections;
using System.Collections.Generic;
using Saxon.Hej.om;

namespace Saxon.Hej.serialize
{
    /// <summary>The character maps of a stylesheet, by name.</summary>
    public class CharacterMapIndex : IEnumerable<CharacterMap>
    {
        private readonly Dictionary<StructuredQName, CharacterMap> index = new Dictionary<StructuredQName, CharacterMap>();

        public void putCharacterMap(StructuredQName name, CharacterMap charMap) { index[name] = charMap; }

        public IEnumerator<CharacterMap> GetEnumerator() { return index.Values.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
