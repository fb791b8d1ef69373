// Plain stand-in for the core engine's description of the options-map parameter of a function: only the members that src/ uses.
using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Sequence = Saxon.Hej.om.Sequence;

namespace Saxon.Hej.functions
{
    /// <summary>
    /// The options parameter of a function: the options it declares, with their default values. A supplied
    /// options map is turned into a dictionary of option values.
    /// </summary>
    public class OptionsParameter
    {
        private readonly Dictionary<string, Sequence> defaultValues = new Dictionary<string, Sequence>();

        /// <summary>The supplied options keyed by name, plus the defaults of declared options that were not supplied.</summary>
        public IDictionary<string, Sequence> processSuppliedOptions(MapItem supplied, XPathContext context)
        {
            Dictionary<string, Sequence> result = new Dictionary<string, Sequence>();
            foreach (KeyValuePair<string, Sequence> d in defaultValues)
            {
                if (d.Value != null)
                {
                    result[d.Key] = d.Value;
                }
            }
            foreach (Saxon.Hej.ma.map.KeyValuePair pair in supplied.keyValuePairs())
            {
                result[pair.key.getStringValue()] = pair.value;
            }
            return result;
        }
    }
}
