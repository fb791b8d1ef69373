/*
 * Builds a schema for the XML namespace by hand, declaring xml:lang, xml:space, xml:base and
 * xml:id without reading any schema document. Types are created directly as user types, registered
 * on the schema, and then attached to attribute declarations; the compiler is used only to merge
 * enumeration facets. xml:lang takes a union of xs:language and a zero-length string type, and
 * xml:space takes an NCName restricted to two values. xml:base and xml:id use the built-in anyURI
 * and ID types.
 */
using System.Collections.Generic;

using Saxon.Eej.config;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.type;
using Saxon.Ejava.lang;

namespace Saxon.Eej.ee.schema.sdoc
{
	/**
     * This class constructs an in-memory schema
     * document that contains information about the XML namespace, including the xml:lang,
     * xml:base, xml:space and xml:id attributes
     */

	public class XMLNamespaceSchema
	{
		/**
         * Build the in-memory schema document
         *
         * @param config the configuration containing these components
         * @return the compiled schema
         */

		public static PreparedSchema buildSchema(EnterpriseConfiguration config)
		{
			SchemaCompiler compiler = new SchemaCompiler(config);
			SingleNamespaceSchema xmlSchemaDoc = new SingleNamespaceSchema(config, NamespaceConstant.XML);

			// define the xml-namespace types
			IList<TypeReference> unionMembers = new List<TypeReference>(2);
			// Members keep the order in which they are added: xs:language first, then the
			// zero-length-string type built below.
			unionMembers.Add(new TypeReference(StandardNames.XS_LANGUAGE, config, null));
			UserAtomicType ustype = new UserAtomicType(config);
			ustype.setBaseTypeReference(new TypeReference(StandardNames.XS_STRING, config, null));
			ustype.setTypeName(new StructuredQName("saxon", NamespaceConstant.SAXON, "zero-length-string"),
							   config.getNamePool().allocateFingerprint(NamespaceConstant.SAXON, "zero-length-string"));
			xmlSchemaDoc.addType(ustype);
			IList<Facet> lf = new List<Facet>(1);
			var lff = new LengthFacet();
			// A length of 0 means that only the empty string matches this type.
			lff.setNumericValue(0);
			lf.Add(lff);
			ustype.setFacetList(lf);
			TypeReference zlsUnionRef = new TypeReference(ustype.getFingerprint(), config, null);
			// The target is set directly, so this reference needs no lookup by name; the
			// xs:language reference above is given no target here.
			zlsUnionRef.setTarget(ustype);
			unionMembers.Add(zlsUnionRef);
			UserUnionType ut = new UserUnionType(config);
			ut.setMemberTypeReferences(unionMembers);
			// The name and the fingerprint come from the same standard name code, which keeps them
			// in agreement.
			ut.setTypeName(StandardNames.getStructuredQName(389), 389);

			xmlSchemaDoc.addType(ut);

			// define the xml:lang attribute

			AttributeDecl xmlLang = new AttributeDecl(xmlSchemaDoc.getConfiguration(), true);
			xmlLang.setAttributeName(new StructuredQName("xml", NamespaceConstant.XML, "lang"));
			xmlLang.setSimpleType(ut);
			xmlSchemaDoc.addAttributeDecl(xmlLang);

			// define the xml:space type

			UserAtomicType xmlSpaceType = new UserAtomicType(config);
			xmlSpaceType.setBaseTypeReference(new TypeReference(StandardNames.XS_NCNAME, config, null));
			xmlSpaceType.setTypeName(StandardNames.getStructuredQName(6), 6);
			lf = new List<Facet>(1);
			EnumerationFacet lff0 = new EnumerationFacet();
			lff0.setValue("default");
			EnumerationFacet lff1 = new EnumerationFacet();
			lff1.setValue("preserve");
			lf.Add(lff0);
			lf.Add(lff1);
			xmlSpaceType.setFacetList(lf);
			try
			{
				// The two enumeration facets are combined here. A SchemaException is rethrown as
				// an AssertionError, so callers see no schema failure from this method.
				xmlSpaceType.mergeEnumerationFacets(compiler);
			}
			catch (SchemaException e)
			{
				throw new AssertionError(e.Message);
			}
			xmlSchemaDoc.addType(xmlSpaceType);

			AttributeDecl xmlSpace = new AttributeDecl(xmlSchemaDoc.getConfiguration(), true);
			xmlSpace.setAttributeName(StandardNames.getStructuredQName(StandardNames.XML_SPACE));
			xmlSpace.setSimpleType(xmlSpaceType);
			xmlSchemaDoc.addAttributeDecl(xmlSpace);

			// define the xml:base attribute

			AttributeDecl xmlBase = new AttributeDecl(xmlSchemaDoc.getConfiguration(), true);
			xmlBase.setAttributeName(StandardNames.getStructuredQName(StandardNames.XML_BASE));
			xmlBase.setSimpleType(BuiltInAtomicType.ANY_URI);
			xmlSchemaDoc.addAttributeDecl(xmlBase);

			// define the xml:id attribute

			AttributeDecl xmlId = new AttributeDecl(xmlSchemaDoc.getConfiguration(), true);
			xmlId.setAttributeName(StandardNames.getStructuredQName(StandardNames.XML_ID));
			xmlId.setSimpleType(BuiltInAtomicType.ID);
			xmlSchemaDoc.addAttributeDecl(xmlId);

			return xmlSchemaDoc;
		}

	}

}
