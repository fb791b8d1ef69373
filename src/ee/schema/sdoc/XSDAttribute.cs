/*
 * Turns an xs:attribute element into an AttributeDecl, an AttributeUse, or both. A named
 * declaration gets an AttributeDecl; a local one also gets an AttributeUse targeting it; a ref
 * creates an AttributeUse that holds only the referenced name. prepareAttributes derives the name,
 * form, value constraint, type, use and inheritable settings. validate records the nearest
 * enclosing complex type and checks the children, and postValidate attaches an inline simpleType
 * as the declaration's type. typeSpecified and isReference are set in prepareAttributes and read
 * by validate, so that order is required.
 */
using Saxon.Eej.config;
using Saxon.Eej.ee.stream;
using Saxon.Eej.ee.trans;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.lib;
using Saxon.Hej.om;

using Saxon.Hej.str;
using Saxon.Hej.tree.attr;
using Saxon.Hej.tree.iter;
using Saxon.Hej.trans;
using Saxon.Hej.s9api;
using Saxon.Hej.type;
using Saxon.Hej.value;


namespace Saxon.Eej.ee.schema.sdoc 
{
	/// <summary>
	/// An XSD attribute declaration in the schema.
	/// Although this class is concerned with a declaration (or reference to a declaration) of an attribute
	/// as a child of a complexType element or an attributeGroup element, we maintain it as a distinct
	/// class from a declaration that appears on a schema element.
	/// </summary>
	
	public class XSDAttribute : SchemaElement 
	{
        /// <summary>
        /// Which of these is set depends on the attributes: a top-level name gives only
        /// attributeDecl, a local name gives both with the use targeting the declaration, and ref
        /// gives only attributeUse.
        /// </summary>
        private AttributeDecl attributeDecl = null;
        private AttributeUse attributeUse = null;
		private bool foundAnnotation = false;
		private bool foundSimpleType = false;
		private bool typeSpecified = false;
		private bool isReference = false;   // set to true when the ref attribute is present

		public XSDAttribute() {}

		protected internal override void prepareAttributes() 
		{
			AttributeMap atts = attributes();
			string pname;

			// Top-level declarations allow fewer attributes and must have a name; use, ref, form
			// and targetNamespace are allowed only locally.
			if (isTopLevel()) 
			{
				string[] allowed = { "default", "fixed", "id", "inheritable", "name", "type" };
				allowAttributes(atts, allowed);
				requireAttribute(atts, "name");

			} else 
			{
				string[] allowed = { "default", "fixed", "form", "id", "inheritable", "name", "ref", "targetNamespace", "type",
					"use" };
				allowAttributes(atts, allowed);
			}

			// isReference is also read by validate, to reject an inline simpleType alongside ref.
			isReference = atts.getValue("", "ref") != null;

			// The effective form is the explicit value, with an invalid one falling back to
			// qualified after an error. Without one it is qualified at top level, otherwise the
			// schema's attributeFormDefault, or unqualified if that is absent too.
			string form = atts.getValue("", "form");
			if (form != null) 
			{
				if (isReference) 
				{
					mutuallyExclusiveAttributes("form", "ref");
				}
				if (!(form.Equals("qualified") || form.Equals("unqualified"))) 
				{
					invalidAttributeValue("form", form, "Must be 'qualified' or 'unqualified'");
					form = "qualified";
				}
			} else if (isTopLevel()) 
			{
				form = "qualified";    // top-level default is qualified
			} else 
			{
				form = getXSDSchema().getAttributeFormDefault();
				if (form == null)
				{
					form = "unqualified";
				}
			}

			// A local targetNamespace is XSD 1.1 only, needs a name and cannot be combined with
			// form; it also sends the name down the qualified path below.
			string targetNamespace = atts.getValue("", "targetNamespace");
			if (targetNamespace != null) 
			{
				if (getXSDSchema().getSchemaCompiler().getLanguageVersion()==SchemaCompiler.LANGUAGE_XSD_VERSION_10)
				{
					error("The targetNamespace cannot be defined locally unless XSD 1.1 is enabled");
				}
				if (atts.getValue("", "name") == null) 
				{
					error("If there is no @name then there must be no @targetNamespace");
				}
				checkMutuallyExclusiveAttributes("targetNamespace", "form");
			}

			pname = atts.getValue("", "name");
			StructuredQName declaredName = null;
			if (pname != null) 
			{
				attributeDecl = new AttributeDecl((EnterpriseConfiguration)getConfiguration(), isTopLevel());
				attributeDecl.setLocator(this);
				// xmlns is reported, but processing continues with that name.
				if (pname.Equals("xmlns")) 
				{
					error("The attribute name 'xmlns' is reserved");
				}
				// name together with ref is an error; the declaration then gets the invalid-name
				// placeholder, and the ref branch below replaces the use.
				if (atts.getValue("", "ref") != null) 
				{
					mutuallyExclusiveAttributes("name", "ref");
					declaredName = StandardNames.SQ_XS_INVALID_NAME;
				} else 
				{
					try 
					{
						// Qualified names, chosen by form or by an explicit targetNamespace, go
						// through a different getComponentName mode from unqualified ones, and are
						// refused when the schema's target namespace is the xsi namespace.
						if (targetNamespace != null || "qualified".Equals(form)) 
						{
							if (getXSDSchema().getTargetNamespace().Equals(NamespaceConstant.XSI))
							{
								error("Attributes cannot be declared in the 'xsi:' namespace");
							}
							declaredName = getComponentName(pname, 1);
						} else 
						{
							declaredName = getComponentName(pname, 2);
						}
						attributeDecl.setAttributeName(declaredName);
					}
					catch (SchemaException e) 
					{
						error(e.Message);
						declaredName =  StandardNames.SQ_XS_INVALID_NAME;

					}
				}
				attributeDecl.setAttributeName(declaredName);
				// A local declaration is wrapped in an AttributeUse whose target is set directly
				// here, unlike the ref case, which records only the name.
				if (!isTopLevel()) 
				{
					attributeUse = new AttributeUse((EnterpriseConfiguration)getConfiguration());
					attributeUse.setTargetComponentName(attributeDecl.getComponentName());
					attributeUse.setTarget(attributeDecl);
					attributeUse.setLocator(this);
				}
			}

			pname = atts.getValue("", "ref");
			if (pname != null) 
			{
				// A ref yields an AttributeUse with only the target name; a name in the xsi
				// namespace also makes the configuration add its built-in schema for that
				// namespace.
				attributeUse = new AttributeUse((EnterpriseConfiguration)getConfiguration());
				attributeUse.setLocator(this);
				try
				{
					declaredName = getComponentName(pname, 0);
					if (declaredName.hasURI(NamespaceConstant.XSI))
					{
						getConfiguration().addSchemaForBuiltInNamespace(NamespaceConstant.XSI);
					}
				}
				catch (SchemaException e) 
				{
					// An unresolvable ref is reported, and the use targets the invalid-name
					// placeholder instead.
					declaredName = StandardNames.SQ_XS_INVALID_NAME;
					error(e.Message);
				}
				attributeUse.setTargetComponentName(declaredName);
			}

			pname = atts.getValue("", "default");
			if (pname != null) 
			{
				// A default is ignored when the attribute name is in the xsi namespace. The
				// constraint goes on the use when one exists and otherwise on the declaration, so
				// a local attribute's default lives on its use.
				if (declaredName == null || !declaredName.hasURI(NamespaceConstant.XSI)) {
					ValueConstraint vc = new ValueConstraint(ValueConstraint.Variety.DEFAULT, StringView.tidy(pname));
					if (attributeUse != null) 
					{
						attributeUse.setValueConstraint(vc);
					} else if (attributeDecl != null) {
						attributeDecl.setValueConstraint(vc);
					}
				}
			}
			processId();
			pname = atts.getValue("", "fixed");
			if (pname != null) 
			{
				// fixed together with default is an error except for xsi names; because fixed is
				// handled after default, its constraint replaces the default one.
				if (atts.getValue("", "default") != null && (declaredName == null || ! declaredName.hasURI(NamespaceConstant.XSI))) 
				{
					mutuallyExclusiveAttributes("fixed", "default");
				}
				ValueConstraint vc = new ValueConstraint(ValueConstraint.Variety.FIXED, StringView.tidy(pname));
				if (attributeUse != null) 
				{
					attributeUse.setValueConstraint(vc);
				} else if (attributeDecl != null) 
				{
					attributeDecl.setValueConstraint(vc);
				}
			}

			pname = atts.getValue("", "type");
			int typeRef = -1;
			// With no type attribute the declaration starts as anySimpleType; postValidate
			// replaces this when an inline simpleType is present.
			if (pname == null) 
			{
				if (attributeDecl != null) 
				{
					attributeDecl.setSimpleType(AnySimpleType.getInstance());
				}
			} else 
			{
				typeSpecified = true;
				// type with ref is reported and ends attribute processing, as does an unresolvable
				// type name, so use, inheritable and the namespace resolver are not handled in
				// those cases.
				if (isReference) 
				{
					mutuallyExclusiveAttributes("type", "ref");
					return;
				}
				try 
				{
					typeRef = getFingerprint(pname, 0);
				}
				catch (SchemaException e) 
				{
					error(e.Message);
					return;
				}

				checkPermittedType(typeRef, pname, "an attribute type");

                if (attributeDecl != null) 
				{
					// The type is recorded by fingerprint rather than as a resolved type object.
					attributeDecl.setTypeReference(new TypeReference(typeRef, getSchema().getConfiguration(), this));
				}
			}

			pname = atts.getValue("", "use");
			if (pname != null) 
			{
				// Inconsistent combinations are reported and then treated as optional: default
				// with anything but optional, and fixed with prohibited unless the language
				// version is XSD 1.0.
				if (atts.getValue("", "default") != null && !pname.Equals("optional")) 
				{
					error("When @default is present, the @use attribute must have the value \"optional\"");
					pname = "optional";
				}
				if (atts.getValue("", "fixed") != null && pname.Equals("prohibited") 
				    && getXSDSchema().getSchemaCompiler().getLanguageVersion()!=SchemaCompiler.LANGUAGE_XSD_VERSION_10) 
				{
					error("When @fixed is present, the @use attribute must not have the value \"prohibited\"");
					pname = "optional";
				}
				Optionality optionality;
				switch (pname) {
					case "required":
						optionality = Optionality.REQUIRED;
						break;
					case "optional":
						optionality = Optionality.OPTIONAL;
						break;
					case "prohibited":
						optionality = Optionality.PROHIBITED;
						break;
					// An unknown use value is reported and read as optional.
					default:
						invalidAttributeValue("use", pname, "Must be required|optional|prohibited");
						optionality = Optionality.OPTIONAL;
						break;
				}
				// use is kept only on an AttributeUse, so a top-level declaration has nowhere to
				// hold it.
				if (attributeUse != null) 
				{
					attributeUse.setUse(optionality);
				}
			}

			pname = atts.getValue("", "inheritable");
			if (pname != null) 
			{
				if (getXSDSchema().getSchemaCompiler().getLanguageVersion()==SchemaCompiler.LANGUAGE_XSD_VERSION_10)
				{
					error("The inheritable attribute cannot be used unless XSD 1.1 is enabled");
				}
				// inheritable is stored as 1 or 0 on the use and as a boolean on the declaration.
				bool inheritable = parseBooleanAttribute("inheritable", pname);
				if (attributeUse != null) {
					attributeUse.setInheritable(inheritable ? 1 : 0);
				}
				if (attributeDecl != null) {
					attributeDecl.setInheritable(inheritable);
				}
			}

			if (atts.getValue("", "fixed") != null || atts.getValue("", "default") != null) 
			{
				// Section 3.2.7: If the {type definition} or {type definition}'s {content type} is
				// or is derived from ID then there must not be a {value constraint}.
				// Since ID is namespace-sensitive, we need to check for this. Expedience tells
				// us to avoid doing this test in the common case where the type is one of the built-in
				// types that is not namespace-sensitive
				bool needResolver = true;
				// For example, type="xs:string" with fixed="a" skips the resolver, while
				// type="xs:QName", a type outside the built-in range tested here, or no type
				// attribute at all leaves needResolver true.
				if (typeSpecified && typeRef < 1024) 
				{
					SchemaType type = BuiltInType.getSchemaType(typeRef);
					if (type is SimpleType && !((SimpleType) type).isNamespaceSensitive()) 
					{
						needResolver = false;
					}
				}
				if (needResolver)
				{
					NamespaceResolver nsc = makeNamespaceContext();
					if (attributeDecl != null) 
					{
						attributeDecl.setNamespaceResolver(nsc);
					}
					if (attributeUse != null) 
					{
						attributeUse.setNamespaceResolver(nsc);
					}
				}
			}
		}

        public AttributeDecl getAttributeDeclaration() 
		{
			return attributeDecl;
		}

        public AttributeUse getAttributeUse() 
		{
			return attributeUse;
		}

		/// <summary>
		/// Check the element is valid in the context in which it appears 
		/// <para/> This method is typically called twice for each element declaration, once to verify that all
		/// top-level references can be resolved, and once for all other references (because forwards
		/// references from top-level declarations to other declarations are not allowed).
		/// </summary>
		/// <exception cref="XPathException"></exception>
		/// <param name="compiler"> the Compiler object </param>
		public override void validate(SchemaCompiler compiler) 
		{
			// A local targetNamespace equal to the schema's own needs no further check.
			string targetNS = getAttributeValue("", "targetNamespace");
			if (targetNS != null && !targetNS.Equals(getXSDSchema().getTargetNamespace())) 
			{
				checkLocalTargetNamespace("attribute");
			}

			if (attributeDecl != null) 
			{
				// locate the containing complexType: needed for the TDC
				AxisIterator iter = iterateAxis(AxisInfo.ANCESTOR);
				NodeInfo anc;
				while ((anc = iter.next()) != null) 
				{
					if (anc is XSDComplexType) 
					{
						attributeDecl.setContainingComplexType(((XSDComplexType)anc).getComplexType());
						break;
					}
				}
			}


			// Children: at most one annotation, which must come before the simpleType, and at most
			// one simpleType, which is not allowed with type or ref; any other child is illegal.
			foreach (NodeInfo child in children()) 
			{
				int fp = child.getFingerprint();
				if (fp == StandardNames.XS_ANNOTATION)
				{
					if (foundAnnotation)
					{
						duplicateElement("annotation");
					}
					if (foundSimpleType)
					{
						mustBeFirstElement("annotation");
					}
					foundAnnotation = true;
				}
				else if (fp == StandardNames.XS_SIMPLE_TYPE)
				{
					if (typeSpecified)
					{
						mutuallyExclusiveElementAndAttribute("simpleType", "type");
					}
					if (isReference)
					{
						mutuallyExclusiveElementAndAttribute("simpleType", "ref");
					}
					if (foundSimpleType)
					{
						duplicateElement("simpleType");
					}
					foundSimpleType = true;
				}
				else
				{
					illegalElement(child);
				}
			}    
		}

		public override void postValidate(SchemaCompiler compiler) 
		{
			foreach (NodeInfo child in children()) 
			{
				int fp = child.getFingerprint();
				// Only a named declaration takes an inline type. The reference is created with its
				// target already set, replacing the anySimpleType default, and the simple type is
				// given its containing attribute name and context component.
				if (fp == StandardNames.XS_SIMPLE_TYPE && attributeDecl != null) 
				{
					SimpleTypeDefinition decl = ((XSDSimpleType)child).getSimpleTypeDefinition();
					TypeReference ref_r = new TypeReference(
						decl.getFingerprint(),
						getSchema().getConfiguration(),
						this);
					ref_r.setTarget(decl);
					attributeDecl.setTypeReference(ref_r);
					decl.setContainingDeclaration(attributeDecl.getComponentName(), false);
					decl.setContextComponent(attributeDecl);
				}
			}
		}
	}
}
