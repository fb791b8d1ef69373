/*
 * Builds the whole table eagerly. tabulate evaluates the root expression and wraps each map or
 * array root in a pedigree wrapper unless it already has one. It then evaluates the select
 * expression with that wrapped root as the context item, so the maps it reaches know their
 * containers. makeRow copies each selected map and walks its pedigree chain upwards, merging in
 * entries from the maps above it; iterate and processLeavingTail both consume the finished list.
 */
using System.Collections.Generic;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.expr.sort;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Eej.xsltextn.pedigree;

namespace Saxon.Eej.xsltextn.instruct
{
    /// <summary>
    /// The saxon:tabulate-maps instruction: flattens a tree of maps and arrays into a table.
    /// Each root value (a map or array) is given a pedigree, and the select expression, with that
    /// root as context item, picks out the maps that are to become rows. Each row is a new map
    /// holding the entries of the selected map together with the entries of the maps above it
    /// in the tree: an entry of a nearer map wins over one with the same key further up, and the
    /// entry through which the tree descends towards the selected map is left out.
    /// </summary>
    public class TabulateMaps : Instruction
    {
        private readonly Operand rootOp;
        /// <summary>
        /// The select expression is evaluated once per root, with that root as its focus.
        /// </summary>
        private readonly Operand selectOp;

        public TabulateMaps(Expression root, Expression select)
        {
            rootOp = new Operand(this, root, OperandRole.INSPECT);
            selectOp = new Operand(this, select, OperandRole.FOCUS_CONTROLLED_ACTION);
        }

        public Expression getRootExpression()
        {
            return rootOp.getChildExpression();
        }

        public Expression getSelectExpression()
        {
            return selectOp.getChildExpression();
        }

        public override IEnumerable<Operand> operands()
        {
            return operandList(rootOp, selectOp);
        }

        public override Expression typeCheck(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            rootOp.typeCheck(visitor, contextInfo);
            // The select expression is checked with the root expression's item type as the static
            // type of its context item.
            selectOp.typeCheck(visitor, new ContextItemStaticInfo(getRootExpression().getItemType(), false));
            return this;
        }

        public override ItemType getItemType()
        {
            return MapType.ANY_MAP_TYPE;
        }

        protected internal override int computeCardinality()
        {
            return StaticProperty.ALLOWS_ZERO_OR_MORE;
        }

        public override bool mayCreateNewNodes()
        {
            return false;
        }

        public override Expression copy(RebindingMap rebindings)
        {
            TabulateMaps t = new TabulateMaps(getRootExpression().copy(rebindings), getSelectExpression().copy(rebindings));
            ExpressionTool.copyLocationInfo(this, t);
            return t;
        }

        public override SequenceIterator iterate(XPathContext context)
        {
            // All rows are built before the first is returned, so an error from any later root is
            // raised on this call.
            return new ListIterator.Of<Item>(tabulate(context));
        }

        public override TailCall processLeavingTail(Outputter output, XPathContext context)
        {
            foreach (Item row in tabulate(context))
            {
                output.append(row);
            }
            return null;
        }

        private List<Item> tabulate(XPathContext context)
        {
            List<Item> rows = new List<Item>();
            SequenceIterator roots = getRootExpression().iterate(context);
            Item root;
            while ((root = roots.next()) != null)
            {
                Item pedigreed;
                if (root is MapItem map)
                {
                    // A value that already carries a pedigree is used as it is, so its chain may
                    // lead past it to maps above it, and their entries then also join the rows.
                    pedigreed = map is PedigreeValue ? map : new PedigreeMapItem(map);
                }
                else if (root is ArrayItem array)
                {
                    pedigreed = array is PedigreeValue ? array : new PedigreeArrayItem(array);
                }
                else
                {
                    throw new XPathException("saxon:tabulate-maps: the root must be a map or array, not " +
                        Err.depict(root), "XPTY0004", getLocation());
                }
                XPathContext c2 = context.newMinorContext();
                // Calling next positions the new focus on its single item, making the pedigreed
                // root the context item of the select expression.
                c2.trackFocus(SingletonIterator.makeIterator(pedigreed)).next();
                SequenceIterator selected = getSelectExpression().iterate(c2);
                Item leaf;
                while ((leaf = selected.next()) != null)
                {
                    // Arrays and atomic values selected here are rejected; only maps can become
                    // rows.
                    if (!(leaf is MapItem))
                    {
                        throw new XPathException("saxon:tabulate-maps: the select expression must select maps, not " +
                            Err.depict(leaf), "XPTY0004", getLocation());
                    }
                    rows.Add(makeRow((MapItem)leaf));
                }
            }
            return rows;
        }

        private static AtomicMatchKey matchKey(AtomicValue key)
        {
            return key.getXPathMatchKey(null, CalendarValue.MISSING_TIMEZONE);
        }

        private static MapItem makeRow(MapItem leaf)
        {
            DictionaryMap row = new DictionaryMap();
            // The leaf's own entries are copied first, from the unwrapped map when the leaf is a
            // pedigree wrapper, so they win over every ancestor entry.
            MapItem own = leaf is PedigreeMapItem pm ? pm.getBaseItem() : leaf;
            foreach (KeyValuePair pair in own.keyValuePairs())
            {
                row.initialPut(pair.key, pair.value);
            }
            // A map without a pedigree is treated as the root of a tree.
            Pedigree step = leaf is PedigreeValue pv ? pv.getPedigree() : Pedigree.PEDIGREE_ROOT;
            // Each step names a container and the key under which the value below it sits; arrays
            // in the chain are passed through without adding entries.
            while (step != null && step.getContainer() != null)
            {
                PedigreeValue container = step.getContainer();
                if (container is PedigreeMapItem ancestor)
                {
                    // Example: for root {"id":1,"a":{"x":2,"b":{"y":3}}} and select ?a?b, the row
                    // holds y 3, x 2 and id 1. "b" is skipped in the middle map and "a" in the
                    // root.
                    AtomicMatchKey pathKey = step.getKey() == null ? null : matchKey(step.getKey());
                    foreach (KeyValuePair pair in ancestor.getBaseItem().keyValuePairs())
                    {
                        if (pathKey != null && pathKey.Equals(matchKey(pair.key)))
                        {
                            continue;
                        }
                        // Maps are visited nearest first and a key already in the row is never
                        // overwritten, which is what makes the nearer entry win.
                        if (row.get(pair.key) == null)
                        {
                            row.initialPut(pair.key, pair.value);
                        }
                    }
                }
                step = container.getPedigree();
            }
            return row;
        }

        public override void export(ExpressionPresenter destination)
        {
            // Because this always fails, a stylesheet that uses the instruction cannot be
            // exported.
            throw new XPathException("saxon:tabulate-maps cannot be exported", "SXST0071");
        }
    }
}
