using Saxon.Hej;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.schema.sdoc
{
    /**
     * A compiled xs:documentation element. Validation (in this case, full schema validation rather than simple facet validation)
     * of this element merely validates the attributes and skips the content. This gives faster performance when loading schemas.
     * This works because, among other things, we never use the documentation element except when generating XML Schema documents.
     */

    public class XSDDocumentation : SchemaElement
    {
        /**
         * Constructor should not be called directly, instances should be made using the makeElement factory method.
         */

        public XSDDocumentation()
        {
        }

        /// <summary>
        /// For xs:appinfo, the SaxonParam children also need their attributes processed, because
        /// validation of the content is skipped below.
        /// </summary>
        public override void processAllAttributes()
        {
            prepareAttributes();
            if (getFingerprint() == StandardNames.XS_APPINFO)
            {
                foreach (NodeInfo child in children())
                {
                    if (child is SaxonParam)
                    {
                        ((SchemaElement)child).processAllAttributes();
                    }
                }
            }
        }


        protected internal override void prepareAttributes()
        {
            var atts = attributes();
            var attNames = new string[] { "source" };
            allowAttributes(atts, attNames);
            string source = atts.getValue("", "source");
            // The source attribute is checked as an anyURI only under XSD 1.0.
            if (getXSDSchema().getSchemaCompiler().getLanguageVersion() == Configuration.XSD10 && source != null)
            {
                if (!StandardURIChecker.getInstance().isValidURI(source))
                {
                    error("Value of source attribute must be a valid anyURI value");
                }
            }
            string lang = atts.getValue(NamespaceConstant.XML, "lang");
            // The validator returns null on success, so a non-null result means the xml:lang value
            // is not a valid language code.
            if (lang != null && StringConverter.StringToLanguage.INSTANCE.validate(StringView.tidy(lang)) != null)
            {
                error("Value of xml:lang attribute is not a valid language code");
            }
        }

        /**
         * Validate whole subtree (includes checking any parameters)
         *
         * @param compiler XSDCompiler to hold the SchemaCompiler processing the document
         */

        public override void validateSubtree(SchemaCompiler compiler)
        {
            // Content is deliberately not validated, which keeps schema loading fast; only the
            // attributes are checked.
            return;
        }

        /**
         * Validate this element
         *
         * @param compiler XSDCompiler to hold the SchemaCompiler processing the document
         */

        public override void validate(SchemaCompiler compiler)
        {
            return;
        }
    }
}
