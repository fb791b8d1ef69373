/*
 * Implements saxon:schema with two call shapes, chosen by argument count. With no arguments it
 * returns a one-argument function that lists whole groups of components from the configuration's
 * super schema. With a kind string and a QName it looks up one named component. Both paths hand
 * components back through getComponentAsFunction, so callers receive function items rather than
 * schema objects, and a lookup that finds nothing yields an empty sequence. The configuration must
 * be an EnterpriseConfiguration, because call casts it before either path runs.
 */
using System.Collections.Generic;
using Saxon.Eej.config;
using Saxon.Eej.ee.schema;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.extfn
{
    /// <summary>
    /// Extension function saxon:schemaInfo()
    /// </summary>

    public class SchemaFn : SystemFunction
    {

        /// <summary>
        /// The registrations in VendorFunctionSetEE give this class arities 0 and 2, so the
        /// dispatch only has to tell those two lengths apart and rejects any other.
        /// </summary>
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {

            // The cast throws InvalidCastException if the running configuration is not the
            // enterprise one.
            EnterpriseConfiguration config = (EnterpriseConfiguration)context.getConfiguration();

            if (arguments.Length == 0)
            {
                return schemaInfo(config);
            }
            else if (arguments.Length == 2)
            {
                // Only the first item of each argument is read; the registered signature requires
                // exactly one item for each.
                string kind = arguments[0].head().getStringValue();
                QNameValue name = (QNameValue)arguments[1].head();
                return schemaComponentInfo(config, kind, name.getStructuredQName());
            }
            else
            {
                throw new XPathException("Call to saxon:schema() requires either 0 or 2 arguments");
            }

        }

        /// <summary>
        /// The returned function has arity 1 and is typed as a component function. It captures
        /// config, so the super schema is read each time the function is called, not when
        /// saxon:schema() is evaluated; schema changes made in between show up in later calls.
        /// </summary>
        private Sequence schemaInfo(EnterpriseConfiguration config)
        {
            Callable callable = new CallableDelegate((context, arguments) => {
                Item kind = arguments[0].head();
                // The argument is a property name; each recognised plural name collects every
                // component of that kind into a list, in the order the super schema enumerates
                // them.
                switch (kind.getStringValue())
                {
                    case "class":
                        // "class" answers with the fixed string "Schema", naming the kind of
                        // component this function describes.
                        return StringValue.bmp("Schema");

                    case "type definitions":
                        IList<Item> allTypes = new List<Item>();
                        foreach (SchemaType t in config.getSuperSchema().getAllTypes())
                        {
                            allTypes.Add(t.getComponentAsFunction());
                        }
                        return SequenceExtent.makeSequenceExtent(allTypes);

                    case "attribute declarations":
                        IList<Item> allAttr = new List<Item>();
                        foreach (AttributeDecl a in config.getSuperSchema().getAttributeDeclarations())
                        {
                            allAttr.Add(a.getComponentAsFunction());
                        }
                        return SequenceExtent.makeSequenceExtent(allAttr);

                    case "element declarations":
                        IList<Item> allElem = new List<Item>();
                        foreach (ElementDecl e in config.getSuperSchema().getElementDeclarations())
                        {
                            allElem.Add(e.getComponentAsFunction());
                        }
                        return SequenceExtent.makeSequenceExtent(allElem);

                    case "attribute group definitions":
                        IList<Item> allAttrGroups = new List<Item>();
                        foreach (AttributeGroupDecl a in config.getSuperSchema().getAllAttributeGroups())
                        {
                            allAttrGroups.Add(a.getComponentAsFunction());
                        }
                        return SequenceExtent.makeSequenceExtent(allAttrGroups);

                    case "model group definitions":
                        IList<Item> allModelGroups = new List<Item>();
                        foreach (ModelGroupDefinition g in config.getSuperSchema().getAllModelGroups())
                        {
                            allModelGroups.Add(g.getComponentAsFunction());
                        }
                        return SequenceExtent.makeSequenceExtent(allModelGroups);

                    case "notation declarations":
                        IList<Item> allNotations = new List<Item>();
                        foreach (Notation n in config.getSuperSchema().getAllNotations())
                        {
                            allNotations.Add(n.getComponentAsFunction());
                        }
                        return SequenceExtent.makeSequenceExtent(allNotations);

                    case "identity-constraint definitions":
                        IList<Item> allIdConstraints = new List<Item>();
                        foreach (IdentityConstraint i in config.getSuperSchema().getIdentityConstraints())
                        {
                            allIdConstraints.Add(i.getComponentAsFunction());
                        }
                        return SequenceExtent.makeSequenceExtent(allIdConstraints);
                    // An unrecognised property name is not an error here; it yields the empty
                    // sequence.
                    default:
                        return EmptySequence.getInstance();
                }
            });
            return new CallableFunction(1, callable, SpecificFunctionType.COMPONENT_FUNCTION_TYPE);

        }

        /// <summary>
        /// Singular kind names select the lookup. Attribute, element and type lookups go through
        /// the configuration, while group, notation and identity-constraint lookups go to its super
        /// schema. A name not listed raises an XPathException, unlike the zero-argument function,
        /// which returns empty for unknown properties.
        /// </summary>
        private Sequence schemaComponentInfo(EnterpriseConfiguration config, string kind, StructuredQName name)
        {

            switch (kind)
            {
                case "attribute declaration":
                    // Casting a null result keeps it null, so a missing declaration reaches the
                    // empty-sequence branch of getComponentInfo.
                    AttributeDecl ad = (AttributeDecl)config.getAttributeDeclaration(name);
                    return getComponentInfo(config, ad);

                case "element declaration":
                    ElementDecl ed = (ElementDecl)config.getElementDeclaration(name);
                    return getComponentInfo(config, ed);

                case "attribute group definition":
                    AttributeGroupDecl ag = config.getSuperSchema().getAttributeGroup(name);
                    return getComponentInfo(config, ag);

                case "model group definition":
                    ModelGroupDefinition md = config.getSuperSchema().getGroup(name);
                    return getComponentInfo(config, md);

                // These two kinds also accept the plural spelling in this singular lookup.
                case "notation declaration":
                case "notation declarations":
                    Notation no = config.getSuperSchema().getNotation(name);
                    return getComponentInfo(config, no);

                case "identity-constraint definition":
                case "identity-constraint definitions":
                    IdentityConstraint ic = config.getSuperSchema().getIdentityConstraint(name);
                    return getComponentInfo(config, ic);

                case "type definition":
                    SchemaType s = config.getSchemaType(name);
                    return getComponentInfo(config, s);

                default:
                    throw new XPathException("Unknown component kind " + kind);
            }

        }

        /// <summary>
        /// Shared by every branch of schemaComponentInfo: a null component, meaning nothing of that
        /// kind and name exists, gives an empty sequence instead of an error.
        /// </summary>
        private Sequence getComponentInfo(EnterpriseConfiguration config, SchemaComponent component)
        {
            if (component == null)
            {
                return EmptySequence.getInstance();
            }
            return component.getComponentAsFunction();
        }

    }

}
