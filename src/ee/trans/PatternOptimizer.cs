using Saxon.Hej.trans.rules;
using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.pattern;
using Saxon.Impl.Helpers;
using Saxon.Hej.expr.parser;
using Saxon.Hej.tree.iter;

namespace Saxon.Eej.ee.trans
{
    /// <summary>
    /// PatternOptimizer is implemented by objects that can analyze a pattern to see
    /// whether it can be matched using an iterative approach rather than a recursive
    /// approach; this mainly matters for use in streaming. The analysis has three parts: 
    /// <ul>
    /// <li/>First, determine a set of characteristics of a node that are sufficient to
    /// determine that the pattern cannot match it. For example, if a pattern contains
    /// the predicate <c>[baz=23]</c> then any candidate node with a <c>baz</c> attribute
    /// whose string value is not "23" cannot match the pattern.
    /// <li/>Second, identify a set of preconditions that have to be satisfied, for example,
    /// that the candidate node has a <c>baz</c> attribute whose value is "23"
    /// <li/>Third, summarise the part of the pattern that can be evaluated
    /// using recursive matching after the characteristics and preconditions have been satisfied.
    /// In practice we only handle this case where the remaining pattern is a true ancestor pattern;
    /// in that case, when a candidate node is being matched we can actually match this part
    /// of the pattern before we do the more extensive testing of characteristics
    /// and preconditions.
    /// </ul>
    /// <para>Here's how the information is represented:</para>
    /// <para>The set of characteristics is represented as a collection of Characteristic objects</para>
    /// </summary>
    public abstract class PatternOptimizer
    {

        /// <summary>
        /// Returns true if this optimizer can analyse the given pattern; process() is meant to be
        /// called only for patterns that pass this test.
        /// </summary>
        public abstract bool appliesTo(Pattern pattern);

        /// <summary>
        /// Process a pattern
        /// </summary>
        /// <param name="rule">the rule to which this pattern belongs</param>
        /// <param name="pattern">the pattern to be processed</param>
        /// <param name="preconditions">a Map containing preconditions; this is a map from the condition to a list of rules to which the condition applies</param>
        /// <param name="characteristics">a Map containing characteristics that may then be evaluated. This is a map from each characteristic to its shared instance</param>
        
        public abstract void process(RuleEE rule, Pattern pattern, IDictionary<Precondition, IList<RuleEE>> preconditions, IDictionary<Characteristic, Characteristic> characteristics);

        /// <summary>
        /// Interns a characteristic so that equal characteristics found in different patterns share
        /// one instance, and so one slot in the matcher's cache. The map is keyed and valued by the
        /// same object, so the first instance added wins and later equal ones are discarded.
        /// </summary>
        protected internal Characteristic allocateCharacteristic(IDictionary<Characteristic, Characteristic> characteristics, Characteristic newChic)
        {
            Characteristic existing = MapUtils.Get(characteristics, newChic);
            if (existing == null)
            {
                MapUtils.Put(characteristics, newChic, newChic);
                return newChic;
            }
            else
            {
                return existing;
            }
        }

        /// <summary>
        /// Records that the rule depends on precondition p. Equal preconditions from different
        /// rules share one list, so a precondition that several rules hold is keyed once. Adding
        /// the same rule twice for the same precondition puts it in the list twice.
        /// </summary>
        protected internal void addPrecondition(RuleEE rule, IDictionary<Precondition, IList<RuleEE>> preconditions, Precondition p)
        {
            if (preconditions.ContainsKey(p))
            {
                MapUtils.Get(preconditions, p).Add(rule);
            }
            else
            {
                IList<RuleEE> list = new List<RuleEE>();
                list.Add(rule);
                MapUtils.Put(preconditions, p, list);
            }
        }
        
    }
}
