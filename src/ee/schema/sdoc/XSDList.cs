/*
 * Handles xs:list inside a simple type. It sets the derivation method of the enclosing type to
 * list and gives it an item type, either from the itemType attribute in prepareAttributes or from
 * an anonymous xs:simpleType child in postValidate. validate reports an error unless exactly one
 * of those two sources is present. An optional saxon:separator attribute supplies a regular
 * expression that becomes the type's token separator.
 */
using System.Collections.Generic;
using Saxon.Eej.config;
using Saxon.Hej.om;
using Saxon.Hej.regex;
using Saxon.Hej.str;
using Saxon.Hej.tree.linked;
using Saxon.Hej.trans;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.schema.sdoc
{
    /**
     * Handler for xs:list elements in schema document
     */

    public class XSDList : SchemaElement
    {
        /// <summary>
        /// The enclosing simple type being built; this element changes it rather than creating a
        /// component of its own.
        /// </summary>
        private SimpleTypeDefinition typeDefinition;
        private bool foundItemType;

        /**
         * Create an XSDList and initialise variables
         */

        public XSDList()
        {

        }

        protected internal override void prepareAttributes()
        {
            typeDefinition = getContainingSimpleType();

            typeDefinition.setDerivationMethodName("list");
            AttributeMap atts = attributes();
            string[] permitted = { "id", "itemType" };
            allowAttributes(atts, permitted);
            processId();
            string someQName = atts.getValue("", "itemType");
            if (someQName != null)
            {
                foundItemType = true;
                int fp;
                try
                {
                    // A name that cannot be resolved is reported, and the method returns before
                    // the separator attribute is processed.
                    fp = getFingerprint(someQName, 0);
                }
                catch (SchemaException err)
                {
                    error(err.Message);
                    return;
                }

                // The two duration types only produce a warning, while the three listed types are
                // reported as errors for use as an item type.
                if (fp == StandardNames.XS_DAY_TIME_DURATION ||
                        fp == StandardNames.XS_YEAR_MONTH_DURATION)
                {
                    warning("Type " + someQName + " is recognized by Saxon but is not interoperable");
                }
                else if (fp == StandardNames.XS_ANY_SIMPLE_TYPE ||
                        fp == StandardNames.XS_UNTYPED_ATOMIC ||
                        fp == StandardNames.XS_UNTYPED)
                {
                    error("Type " + someQName + " cannot be used as an item type");
                }
                
                TypeReference itemType = new TypeReference(fp, (EnterpriseConfiguration)getConfiguration(), this);
                typeDefinition.setItemTypeReference(itemType);
            }

            string separatorAtt = atts.getValue("http://saxon.sf.net/", "separator");
            if (separatorAtt != null)
            {
                IList<string> warnings = new List<string>();
                try
                {
                    // The expression is compiled with no flags in the XSD11 dialect. One that
                    // matches the empty string, such as "\s*", is reported; ",\s*" is accepted.
                    // Compiler warnings are passed on, and the separator is set whenever
                    // compilation succeeds.
                    RegularExpression res = getConfiguration().compileRegularExpression(StringView.tidy(separatorAtt), "", "XSD11", warnings);
                    if (res.matches(EmptyUnicodeString.getInstance()))
                    {
                        error("The regular expression in saxon:separator must not be one that matches a zero-length string");
                    }
                    foreach (string message in warnings)
                    {
                        warning(message);
                    }
                    typeDefinition.setTokenSeparator(res);
                }
                catch (XPathException e)
                {
                    error("Error in saxon:separator regular expression: " + e.Message);
                }
            }
        }

        public override void validate(SchemaCompiler compiler)
        {
            bool seenAnnotation = false;
            bool seenSimpleType = false;
            foreach (NodeInfo child in children())
            {
                switch (child.getFingerprint())
                {
                    // An annotation must come before any simpleType child, and each may appear at
                    // most once.
                    case StandardNames.XS_ANNOTATION:
                        if (seenSimpleType)
                        {
                            mustBeFirstElement("annotation");
                        }
                        if (seenAnnotation)
                        {
                            duplicateElement("annotation");
                        }
                        seenAnnotation = true;
                        break;

                    case StandardNames.XS_SIMPLE_TYPE:
                        if (foundItemType)
                        {
                            mutuallyExclusiveElementAndAttribute("simpleType", "itemType");
                        }
                        if (seenSimpleType)
                        {
                            duplicateElement("simpleType");
                        }
                        seenSimpleType = true;
                        break;

                    default:
                        illegalElement(child);
                        break;
                }
            }

            if (!foundItemType && !seenSimpleType)
            {
                string mess = "A <list> element must either have an @itemType attribute or a <simpleType> child";
                error(mess);
            }

        }

        public override void postValidate(SchemaCompiler compiler)
        {

            // Resolve any local type definition

            foreach (NodeInfo child in children())
            {
                // The reference is built from the local type's fingerprint and targeted directly
                // at that type, replacing any reference set from itemType.
                if (child.getFingerprint() == StandardNames.XS_SIMPLE_TYPE)
                {
                    SimpleTypeDefinition localType = ((XSDSimpleType)child).getSimpleTypeDefinition();
                    TypeReference itemType = new TypeReference(
                        localType.getFingerprint(), (EnterpriseConfiguration)getConfiguration(), child);
                    itemType.setTarget(localType);
                    typeDefinition.setItemTypeReference(itemType);
                }
            }
        }
    }
}
