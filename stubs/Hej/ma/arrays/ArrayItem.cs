// Plain stand-in for the core engine's ArrayItem: only the members that src/ uses.
using System.Collections.Generic;
using Saxon.Hej.om;
using Saxon.Hej.z;

namespace Saxon.Hej.ma.arrays
{
    /// <summary>An XDM array: a function item whose members are sequences, indexed from 0 here.</summary>
    public interface ArrayItem : Function
    {
        GroundedValue get(int index);
        ArrayItem put(int index, GroundedValue newValue);
        int arrayLength();
        bool isEmpty();
        IEnumerable<GroundedValue> members();
        ArrayItem concat(ArrayItem other);
        ArrayItem remove(int index);
        ArrayItem removeSeveral(IntSet positions);
        ArrayItem subArray(int start, int end);
        ArrayItem insert(int position, GroundedValue member);
    }
}
