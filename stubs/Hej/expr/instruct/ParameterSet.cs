// Plain stand-in for the core engine's ParameterSet class: only the members that src/ uses.
using System.Collections.Generic;
using Saxon.Hej.om;
using Sequence = Saxon.Hej.om.Sequence;

namespace Saxon.Hej.expr.instruct
{
    /// <summary>Stand-in for a set of parameters (names and values) passed to a template or function.</summary>
    public class ParameterSet
    {
        private readonly List<StructuredQName> keys;
        private readonly List<Sequence> values;
        private readonly List<bool> typeChecked;

        public ParameterSet(int capacity)
        {
            keys = new List<StructuredQName>(capacity);
            values = new List<Sequence>(capacity);
            typeChecked = new List<bool>(capacity);
        }

        /// <summary>A copy of an existing set, with room for some more entries.</summary>
        public ParameterSet(ParameterSet existing, int extra) : this((existing == null ? 0 : existing.size()) + extra)
        {
            if (existing != null)
            {
                keys.AddRange(existing.keys);
                values.AddRange(existing.values);
                typeChecked.AddRange(existing.typeChecked);
            }
        }

        public int size()
        {
            return keys.Count;
        }

        public void put(StructuredQName name, Sequence value, bool isChecked)
        {
            int i = keys.IndexOf(name);
            if (i >= 0)
            {
                values[i] = value;
                typeChecked[i] = isChecked;
            }
            else
            {
                keys.Add(name);
                values.Add(value);
                typeChecked.Add(isChecked);
            }
        }

        public StructuredQName[] getParameterNames()
        {
            return keys.ToArray();
        }

        public Sequence getValue(int index)
        {
            return values[index];
        }

        /// <summary>Replaces each value by its fully evaluated (grounded) form.</summary>
        public void materializeValues()
        {
            for (int i = 0; i < values.Count; i++)
            {
                if (values[i] != null)
                {
                    values[i] = values[i].materialize();
                }
            }
        }
    }
}
