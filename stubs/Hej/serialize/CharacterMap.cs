// Plain stand-in for the core engine's CharacterMap: only the members that src/ calls.
using System.Collections.Generic;
using Saxon.Hej.om;
using Saxon.Hej.trace;

namespace Saxon.Hej.serialize
{
    /// <summary>A named character map: characters (code points) and the strings that replace them on output.</summary>
    public class CharacterMap
    {
        private readonly StructuredQName name;
        private readonly SortedDictionary<int, string> charMap;

        public CharacterMap(StructuredQName name, IDictionary<int, string> map)
        {
            this.name = name;
            charMap = new SortedDictionary<int, string>(map);
        }

        public StructuredQName getName() { return name; }

        /// <summary>The replacement for a code point, or null if it is not mapped.</summary>
        public string map(int c)
        {
            string s;
            return charMap.TryGetValue(c, out s) ? s : null;
        }

        /// <summary>All the mappings, by code point.</summary>
        internal IDictionary<int, string> entries() { return charMap; }

        /// <summary>Writes the map to an export: one "m" child per mapping, with the code point and its string.</summary>
        public void export(ExpressionPresenter @out)
        {
            @out.startElement("charMap");
            @out.emitAttribute("name", name.getEQName());
            foreach (KeyValuePair<int, string> e in charMap)
            {
                @out.startElement("m");
                @out.emitAttribute("c", e.Key.ToString());
                @out.emitAttribute("s", e.Value);
                @out.endElement();
            }
            @out.endElement();
        }
    }
}
