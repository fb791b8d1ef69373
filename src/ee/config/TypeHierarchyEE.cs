/*
 * Compares two node types for schema-aware processing, building on the base type hierarchy.
 * computeContentRelationship settles document-node tests first. Otherwise it compares the tests'
 * content types through schemaTypeRelationship, and it may first swap in an element declaration's
 * type when the other side's optional name set has exactly one member. It then works out whether
 * each side is nillable and weakens the affinity when only one side is. A missing schema component
 * ends the comparison early with OVERLAPS.
 */
using System;
using Saxon.Eej.ee.serialize;
using Saxon.Eej.ee.style;
using Saxon.Eej.ee.trace;
using Saxon.Eej.ee.trans;
using Saxon.Eej.ee.type;
using Saxon.Eej.ee.validate;
using Saxon.Eej.type;
using Saxon.Hej.expr.visit;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.serialize;
using Saxon.Hej.trans;
using Saxon.Hej.trans.rules;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr;
using Saxon.Hej.type;
using Saxon.Hej.expr.accum;
using Saxon.Ejavax.xml.transform;
using Saxon.Ejavax.xml.transform.sax;
using Saxon.Ejavax.xml.transform.dom;
using Saxon.Ejava.util;
using Saxon.Ejava;
using Saxon.Ejava.lang;
using Saxon.Hej.util;
using Saxon.Eej.ee.stream;
using Saxon.Hej;
using Saxon.Eej.ee.pattern;
using Saxon.Hej.pattern;
using Saxon.Eej.ee.expr;
using Saxon.Eej.ee.expr.sort;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.expr.flwor;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions.hof;
using Saxon.Hej.ma.map;
using Saxon.Hej.ma.trie;
using Saxon.Hej.om;
using Saxon.Hej.sort;
using Saxon.Hej.z;
namespace Saxon.Eej.ee.config
{
    public class TypeHierarchyEE : TypeHierarchy
    {
        public TypeHierarchyEE(Configuration config) : base(config)
        {
        }

        /// <summary>
        /// Returns the shared AnyFunctionType instance instead of building a new type.
        /// </summary>
        public override ItemType getGenericFunctionItemType()
        {
            return AnyFunctionType.getInstance();
        }


        protected internal override Affinity computeContentRelationship(ItemType t1, ItemType t2, Optional<IntSet> on1, Optional<IntSet> on2)
        {
            // DISJOINT is only a starting value: each path assigns resultSoFar before reading it,
            // or returns early.
            Affinity resultSoFar = Affinity.DISJOINT;

            // Both start as true, and the document-node branches never change them, so the
            // nillability adjustment below has no effect there.
            bool t1nillable = true;
            bool t2nillable = true;
            if (t1 is DocumentNodeTest)
            {
                if (t2 is DocumentNodeTest)
                {
                    resultSoFar = relationship(((DocumentNodeTest)t1).getElementTest(), ((DocumentNodeTest)t2).getElementTest());
                }
                else
                {
                    resultSoFar = Affinity.SUBSUMED_BY;
                }
            }
            else if (t2 is DocumentNodeTest)
            {
                resultSoFar = Affinity.SUBSUMES;
            }
            else
            {
                SchemaType schemaType1 = ((NodeTest)t1).getContentType();
                SchemaType schemaType2 = ((NodeTest)t2).getContentType();

                try
                {

                    // When t1 is a schema-element test and on2 holds exactly one integer, that
                    // integer is looked up as an element declaration, and the declaration's type
                    // replaces t1's content type. If no declaration is found, the content type is
                    // kept.
                    if (t1 is SchemaElementTest && on2.isPresent() && on2.get().size() == 1)
                    {
                        IntIterator ii = on2.get().iterator();
                        int fp2 = ii.hasNext() ? ii.next() : -1;
                        SchemaDeclaration decl2 = config.getElementDeclaration(fp2);
                        if (decl2 != null)
                        {
                            schemaType1 = decl2.getType();
                        }
                    }
                }
                catch (MissingComponentException e)
                {
                    // we really don't know. Having no decl is not the same as the decl being any type, it
                    // happens when there's no decl present
                    return Affinity.OVERLAPS;
                }

                try
                {
                    // This mirrors the step above: a single entry in on1 can supply t2's content
                    // type.
                    if (t2 is SchemaElementTest && on1.isPresent() && on1.get().size() == 1)
                    {
                        IntIterator ii = on1.get().iterator();
                        int fp1 = ii.hasNext() ? ii.next() : -1;
                        SchemaDeclaration decl1 = config.getElementDeclaration(fp1);
                        if (decl1 != null)
                        {
                            schemaType2 = decl1.getType();
                        }
                    }
                }
                catch (MissingComponentException e)
                {
                    // Returning here skips the nillability adjustment, so OVERLAPS is reported
                    // whatever the tests' nillability.
                    return Affinity.OVERLAPS;
                }

                resultSoFar = schemaTypeRelationship(schemaType1, schemaType2);

                t1nillable = ((NodeTest)t1).isNillable();
                // t1 counts as nillable only if it is nillable for every integer in on2, and the
                // scan stops at the first that is not. For example, on2 = {a, b} with b not
                // nillable gives false. Sets of 1000 or more members keep the test's own answer.
                if (t1nillable && t1 is SchemaElementTest && on2.isPresent() && on2.get().size() < 1000)
                {
                    IntIterator ii = on2.get().iterator();
                    while (ii.hasNext())
                    {
                        t1nillable = ((SchemaElementTest)t1).isNillable(ii.next());
                        if (!t1nillable)
                        {
                            break;
                        }
                    }
                }
                t2nillable = ((NodeTest)t2).isNillable();
                if (t2nillable && t2 is SchemaElementTest && on1.isPresent() && on1.get().size() < 1000)
                {
                    IntIterator ii = on1.get().iterator();
                    while (ii.hasNext())
                    {
                        t2nillable = ((SchemaElementTest)t2).isNillable(ii.next());
                        if (!t2nillable)
                        {
                            break;
                        }
                    }
                }

            }

            // When exactly one side is nillable, the affinity is weakened. SUBSUMES becomes
            // OVERLAPS if only t2 is nillable, and SUBSUMED_BY becomes OVERLAPS if only t1 is.
            // DISJOINT and OVERLAPS pass through unchanged.
            if (t1nillable != t2nillable)
            {
                switch (resultSoFar)
                {
                    case Affinity.SUBSUMES:
                        if (t2nillable)
                        {
                            resultSoFar = Affinity.OVERLAPS;
                        }
                        break;
                    case Affinity.SUBSUMED_BY:
                        if (t1nillable)
                        {
                            resultSoFar = Affinity.OVERLAPS;
                        }
                        break;
                    case Affinity.SAME_TYPE:
                        // Equal content types are split by nillability: a nillable t1 with a
                        // non-nillable t2 gives SUBSUMES, and the reverse gives SUBSUMED_BY.
                        resultSoFar = t1nillable ? Affinity.SUBSUMES : Affinity.SUBSUMED_BY;
                        break;
                }
            }
            return resultSoFar;
        }
    }
}
