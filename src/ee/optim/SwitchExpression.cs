using System;
using System.Collections.Generic;
using Expression = Saxon.Hej.expr.Expression;
using AtomicMatchKey = Saxon.Hej.expr.sort.AtomicMatchKey;
using Literal = Saxon.Hej.expr.Literal;
using Choose = Saxon.Hej.expr.instruct.Choose;
using Operand = Saxon.Hej.expr.Operand;
using OperandRole = Saxon.Hej.expr.OperandRole;
using OperandUsage = Saxon.Hej.expr.OperandUsage;
using StaticProperty = Saxon.Hej.expr.StaticProperty;
using TailCall = Saxon.Hej.expr.instruct.TailCall;
using TailCallReturner = Saxon.Hej.expr.instruct.TailCallReturner;
using AtomicValue = Saxon.Hej.value.AtomicValue;
using Cardinality = Saxon.Hej.value.Cardinality;
using SequenceType = Saxon.Hej.value.SequenceType;
using CodepointCollator = Saxon.Hej.expr.sort.CodepointCollator;
using ConditionalInstruction = Saxon.Hej.expr.instruct.ConditionalInstruction;
using XPathContext = Saxon.Hej.expr.XPathContext;
using RebindingMap = Saxon.Hej.expr.parser.RebindingMap;
using CalendarValue = Saxon.Hej.value.CalendarValue;
using TypeHierarchy = Saxon.Hej.type.TypeHierarchy;
using BuiltInAtomicType = Saxon.Hej.type.BuiltInAtomicType;
using ItemType = Saxon.Hej.type.ItemType;
using Type = Saxon.Hej.type.Type;
using Outputter = Saxon.Hej.@event.Outputter;
using NoDynamicContextException = Saxon.Hej.trans.NoDynamicContextException;
using ExpressionPresenter = Saxon.Hej.trace.ExpressionPresenter;
using StringCollator = Saxon.Hej.lib.StringCollator;
using Item = Saxon.Hej.om.Item;
using SequenceIterator = Saxon.Hej.om.SequenceIterator;
using ListUtils = Saxon.Impl.Helpers.ListUtils;
using MapUtils = Saxon.Impl.Helpers.MapUtils;

namespace Saxon.Eej.ee.optim {

    /// <summary>
    /// A SwitchExpression is used when all the conditions in an XSLT xsl:choose instruction
    /// test the value of the same expression
    /// </summary>
    /// <remarks>
    /// Created 2007-12-05
    /// Rewritten 2010-12-01. The format of this expression instruction has been totally changed
    /// in Saxon 9.3, so that from this release there is a specialist class for switch. This is the
    /// EnterpriseEdition version, in which the case keys are held in a map from match keys to
    /// actions, so the matching case is found by a direct lookup.
    /// </remarks>
    public class SwitchExpression : Expression, TailCallReturner, ConditionalInstruction {

        /// <summary>
        /// The subject must be a single atomic value; an empty subject selects the default action.
        /// </summary>
        public static readonly OperandRole SUBJECT =
            new OperandRole(0, OperandUsage.ABSORPTION, SequenceType.SINGLE_ATOMIC);

        private readonly Operand subjectOp;

        // One per case
        private readonly IList<Operand> actions;

        // All the comparison values associated with all the conditions
        private readonly IDictionary<AtomicMatchKey, int> map;
        private IDictionary<AtomicMatchKey, AtomicValue> originalValues;

        // The default action
        private readonly Operand defaultActionOp;

        // Static information
        private readonly StringCollator collation;
        private bool _isInstruction = false;

        /// <summary>
        /// Private constructor for SwitchExpression. This is used by the copy() method
        /// </summary>
        /// <param name="commonlhs">well, the common left hand side</param>
        /// <param name="cases">A set of (AtomicMatchKey, Integer) pairs. The matching key is a representation of
        /// a case condition value, given a collation, which is suitable for exact matching (it deals with the
        /// problem that we can't directly compare a double NaN with itself, etc). The integer is the index
        /// of the corresponding action in the actions array.</param>
        /// <param name="actions">An array of actions. Each action is an expression that is
        /// evaluated to get the value of an xsl:when branch. There will be one action for the
        /// xsl:otherwise, or an EmptySequence action if there is no xsl:otherwise.</param>
        /// <param name="otherwise">the default action</param>
        /// <param name="collation">the collation to be used (yes, we do have to allow for the
        /// possibility that it's not the default codepoint collation)</param>
        /// 
        private SwitchExpression(Expression commonlhs, IDictionary<AtomicMatchKey, int> cases,
                IList<Operand> actions, Expression otherwise, StringCollator collation) {
            subjectOp = new Operand(this, commonlhs, SUBJECT);
            // The case map is copied, so the copy and the original do not share the dictionary.
            map = new Dictionary<AtomicMatchKey, int>(cases);
            this.actions = new List<Operand>(actions.Count);
            foreach (Operand a in actions) {
                // Each action is copied once more here with a fresh rebinding map, even though
                // copy() has already copied it. The role stays CHOICE_ACTION.
                this.actions.Add(new Operand(this, a.getChildExpression().copy(new RebindingMap()), Choose.CHOICE_ACTION));
            }
            defaultActionOp = new Operand(this, otherwise, Choose.CHOICE_ACTION);
            this.collation = collation;
        }

        /// <summary>
        /// Create a switch expression. Note, we do not initially attempt to sort the SwitchCaseInfo
        /// because it's too early to evaluate constant expressions, and without this we can't really
        /// evaluate static cases.
        /// </summary>
        /// <param name="switchCaseInfo">Description of the switch expression and its cases</param>
        public SwitchExpression(SwitchCaseInfo switchCaseInfo) {
            originalValues = switchCaseInfo.originalValues;
            subjectOp = new Operand(this, switchCaseInfo.commonlhs, SUBJECT);
            map = new Dictionary<AtomicMatchKey, int>(switchCaseInfo.index.Count);
            actions = new List<Operand>(switchCaseInfo.index.Count);
            // Several case values can share one action expression. The action is found by
            // reference, so it gets a single slot in actions and each key maps to that slot. For
            // example, keys 1, 2 and 3 where 1 and 3 share action A give actions [A, B] and map
            // {1:0, 2:1, 3:0}.
            foreach (KeyValuePair<AtomicMatchKey, Expression> e in switchCaseInfo.index) {
                Expression action = e.Value;
                int i = -1;
                // The loop does not stop early; if the same reference appears more than once, the
                // last index found wins.
                for (int j = 0; j < actions.Count; j++) {
                    if (actions[j].getChildExpression() == action) {
                        i = j;
                    }
                }
                if (i == -1) {
                    i = actions.Count;
                    actions.Add(new Operand(this, action, Choose.CHOICE_ACTION));
                }
                MapUtils.Put(map, e.Key, i);
            }
            defaultActionOp = new Operand(this, switchCaseInfo.defaultAction, Choose.CHOICE_ACTION);
            collation = switchCaseInfo.collation;
        }

        /// <summary>
        /// Mark this switch instruction as a Saxon extension instruction
        /// </summary>
        /// <param name="inst">if true, mark this as an instruction, else mark it as an expression</param>
        public void setInstruction(bool inst) {
            _isInstruction = inst;
        }

        public override bool isInstruction() {
            return _isInstruction;
        }

        /// <summary>
        /// Get the expression which all the case conditionsets compare against
        /// </summary>
        /// <returns></returns>

        public Expression getSubjectExpression() {
            return subjectOp.getChildExpression();
        }

        /// <summary>
        /// Get the map from comparison values to case numbers,
        /// </summary>
        /// <returns></returns>

        public IDictionary<AtomicMatchKey, int> getCaseMap() {
            return map;
        }

        /// <summary>
        /// Get the "otherwise" expression
        /// </summary>
        /// <returns></returns>

        public Expression getOtherwiseExpression() {
            return defaultActionOp.getChildExpression();
        }

        public Operand getAction(int index) {
            return actions[index];
        }

        public IList<Operand> getActions() {
            return actions;
        }

        public Operand getOtherwiseOperand() {
            return defaultActionOp;
        }

        public override IEnumerable<Operand> operands() {
            var list = new System.Collections.Generic.List<Operand>();
            list.Add(subjectOp);
            list.Add(defaultActionOp);
            ListUtils.AddAll(list, actions);
            return list;
        }

        public StringCollator getCollation() {
            return collation;
        }

        protected internal override int computeCardinality() {
            // Combines the cardinalities of the default and of every case action; once the result
            // allows zero or more, no further union can widen it, so the loop stops.
            int c = getOtherwiseExpression().getCardinality();
            foreach (Operand a in actions) {
                c = Cardinality.union(c, a.getChildExpression().getCardinality());
                if (c == StaticProperty.ALLOWS_ZERO_OR_MORE) {
                    return c;
                }
            }
            return c;
        }

        /// <summary>
        /// Moving a subexpression out of a branch would evaluate it even when that branch is not
        /// chosen.
        /// </summary>
        public override bool allowExtractingCommonSubexpressions() {
            // Don't risk taking subexpressions out of the branches of the switch
            return false;
        }

        public override Expression copy(RebindingMap rebindings) {
            var newActions = new List<Operand>();
            foreach (Operand a in actions) {
                newActions.Add(new Operand(this, a.getChildExpression().copy(rebindings), Choose.CHOICE_ACTION));
            }
            var oc = new SwitchExpression(getSubjectExpression().copy(rebindings),
                map, newActions, getOtherwiseExpression().copy(rebindings), collation);
            // Original values are shared by reference, not copied; they are only read when
            // exporting.
            oc.originalValues = originalValues;
            return oc;
        }

        public override void export(ExpressionPresenter @out) {
            @out.startElement("switch", this);
            // The collation attribute is written only when it is not the codepoint collation, so
            // readers must treat a missing attribute as codepoint.
            if (!(collation == CodepointCollator.getInstance())) {
                @out.emitAttribute("coll", collation.getCollationURI());
            }
            @out.setChildRole("value");
            getSubjectExpression().export(@out);
            // Each case exports the original value stored for its match key, since the match key
            // itself is a normalised form of that value.
            foreach (AtomicMatchKey n in MapUtils.KeySet(map)) {
                @out.startElement("case", this);
                Literal.exportAtomicValue(MapUtils.Get(originalValues, n), @out);
                int index = MapUtils.Get(map, n);
                actions[index].getChildExpression().export(@out);
                @out.endElement();
            }
            @out.setChildRole("default");
            getOtherwiseExpression().export(@out);
            @out.endElement();
        }

        public override ItemType getItemType() {
            ItemType th = getOtherwiseExpression().getItemType();
            TypeHierarchy tt = getConfiguration().getTypeHierarchy();
            foreach (Operand a in actions) {
                Expression exp = a.getChildExpression();
                // The result type is the common supertype of the default and all case types.
                th = Type.getCommonSuperType(th, exp.getItemType(), tt);
            }
            return th;
        }

        public override Expression unordered(bool retainAllNodes, bool forStreaming) {
            foreach (Operand a in actions) {
                Expression b = a.getChildExpression().unordered(retainAllNodes, forStreaming);
                if (b != a.getChildExpression()) {
                    a.setChildExpression(b);
                }
            }
            // The default action is always replaced, even if unordered() returns the same
            // expression.
            defaultActionOp.setChildExpression(getOtherwiseExpression().unordered(retainAllNodes, forStreaming));
            return this;
        }

        #region execution
        /// <summary>
        /// Evaluate as an expression.
        /// </summary>
        public override Item evaluateItem(XPathContext context) {
            // Every evaluation path follows the same rule: an empty subject, or a key with no
            // entry in the map, goes to the default action. The key uses the dynamic implicit
            // timezone, whereas makeIndex builds keys with no timezone.
            var val = (AtomicValue)getSubjectExpression().evaluateItem(context);
            if (val == null) {
                return getOtherwiseExpression().evaluateItem(context);
            }
            var key = val.getXPathMatchKey(collation, context.getImplicitTimezone());
            int index = getIndex(key);
            if (index == -1) {
                return getOtherwiseExpression().evaluateItem(context);
            }
            return actions[index].getChildExpression().evaluateItem(context);
        }

        private int getIndex(AtomicMatchKey key) {
            // -1 signals no matching case, since valid action indexes start at 0.
            return MapUtils.GetOrDefault(map, key, -1);
        }

        /// <summary>
        /// Evaluate as an expression.
        /// </summary>
        public override SequenceIterator iterate(XPathContext context) {
            var val = (AtomicValue)getSubjectExpression().evaluateItem(context);
            if (val == null) {
                return getOtherwiseExpression().iterate(context);
            }
            var key = val.getXPathMatchKey(collation, context.getImplicitTimezone());
            int index = getIndex(key);
            if (index == -1) {
                return getOtherwiseExpression().iterate(context);
            }
            return actions[index].getChildExpression().iterate(context);
        }

        /// <summary>
        /// Evaluate as an expression.
        /// </summary>
        public override void process(Outputter output, XPathContext context) {
            var val = (AtomicValue)getSubjectExpression().evaluateItem(context);
            if (val == null) {
                getOtherwiseExpression().process(output, context);
            } else {
                var key = val.getXPathMatchKey(collation, context.getImplicitTimezone());
                int index = getIndex(key);
                if (index == -1) {
                    getOtherwiseExpression().process(output, context);
                } else {
                    actions[index].getChildExpression().process(output, context);
                }
            }
        }

        /// <summary>
        /// Handle a conditional instruction, either a switch or a choose or an xsl:if, when processed
        /// in push mode.
        /// </summary>
        public TailCall processLeavingTail(Outputter output, XPathContext context) {
            var val = (AtomicValue)getSubjectExpression().evaluateItem(context);
            if (val == null) {
                return doTailCall(getOtherwiseExpression(), output, context);
            }
            var key = val.getXPathMatchKey(collation, context.getImplicitTimezone());
            int index = MapUtils.GetOrDefault(map, key, -1);
            if (index == -1) {
                return doTailCall(getOtherwiseExpression(), output, context);
            }
            return doTailCall(actions[index].getChildExpression(), output, context);
        }

        private TailCall doTailCall(Expression o, Outputter output, XPathContext context) {
            // Actions that can return tail calls pass them to the caller instead of being run
            // fully here; other actions are processed directly, and null is returned.
            if (o is TailCallReturner) {
                return ((TailCallReturner)o).processLeavingTail(output, context);
            }
            o.process(output, context);
            return null;
        }

        /// <summary>
        /// EnterpriseEdition implementation of SwitchExpression returns 7.
        /// </summary>
        public override int getImplementationMethod() {
            // Combines the evaluate, iterate and process flags.
            return
                Expression.EVALUATE_METHOD |
                Expression.ITERATE_METHOD |
                Expression.PROCESS_METHOD;
        }


        #endregion
        /// <summary>
        /// Return the expression name as a string. This appears in the output of explain() displays.
        /// </summary>
        public override string getExpressionName() {
            return "switch";
        }

        /// <summary>
        /// Get the name of the streaming implementation of this class.
        /// </summary>
        public override string getStreamerName() {
            return "SwitchExpression";
        }



        /// <summary>
        /// A SwitchCaseInfo object holds the elements that make up a switch
        /// </summary>
        public class SwitchCaseInfo {           // info about all the cases for the given key expression
            public Expression commonlhs;  // the key expression
            public BuiltInAtomicType commontype;  // the static type of key expression
            public StringCollator collation;      // the collation to be used for comparing the case conditions with the key
            public Dictionary<AtomicMatchKey, Expression> index =     // mapping from case value to action
                new Dictionary<AtomicMatchKey, Expression>();
            public Expression defaultAction;            // action if no case matches
            public Dictionary<AtomicMatchKey, AtomicValue> originalValues =    // original case values
                new Dictionary<AtomicMatchKey, AtomicValue>();

            public IList<AtomicValue> values = new List<AtomicValue>();  // in parallel with actions
            public IList<Expression> actions = new List<Expression>();    // in parallel with values

            /// <summary>
            /// Make an index out of the collected items.
            /// </summary>
            /// <returns>False if it is found that this cannot be done after all</returns>

            public bool makeIndex() {
                // values and actions are parallel lists: entry i of one goes with entry i of the
                // other.
                for (int i = 0; i < values.Count; i++) {
                    AtomicValue value = values[i];
                    Expression action = actions[i];
                    try {
                        // Case keys are built with no timezone. Keys that cannot be computed
                        // without a dynamic context, or that give a null key, make the index
                        // unusable, and false is returned.
                        AtomicMatchKey key = value.getXPathMatchKey(collation, CalendarValue.MISSING_TIMEZONE);
                        if (key == null) {
                            return false;
                        }
                        // When two case values have the same match key, the first one in list
                        // order keeps both the action and the original value, following
                        // xsl:choose's first-match rule.
                        if (MapUtils.Get(index, key) == null) {
                            MapUtils.Put(index, key, action);
                            MapUtils.Put(originalValues, key, value);
                        }
                    } catch (NoDynamicContextException) {
                        return false;
                    }
                }
                return true;
            }

        }
    }
}
