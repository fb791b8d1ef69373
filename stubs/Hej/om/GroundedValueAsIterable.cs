// Plain stand-in for the core engine's GroundedValueAsIterable: lets foreach walk the items of a grounded value.
using System.Collections;
using System.Collections.Generic;

namespace Saxon.Hej.om
{
    public class GroundedValueAsIterable : IEnumerable<Item>
    {
        private readonly GroundedValue value;

        public GroundedValueAsIterable(GroundedValue value)
        {
            this.value = value;
        }

        public IEnumerator<Item> GetEnumerator()
        {
            return value.asIterable().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
