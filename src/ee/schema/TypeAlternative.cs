/*
 * Represents an xs:alternative within an element declaration. It stores the compiled condition,
 * its source text, the namespace context, base URI, default namespace, declared parameters and a
 * TypeReference. fixup resolves that reference and then fixes up the target type. serialize writes
 * the alternative as an alternativeType element in the schema component model.
 * getComponentAsFunction exposes its properties as a one-argument function keyed by a
 * property-name string.
 */
using System.Collections.Generic;
using Saxon.Ejava.lang;
using Saxon.Ejavax.xml.transform;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.sxpath;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.schema
{

	/// <summary>
	/// Represents a type alternative within an element declaration (the xs:alternative element)
	/// </summary>
	public class TypeAlternative : SchemaStructure
	{

		public TypeAlternative(Saxon.Eej.config.EnterpriseConfiguration config, XPathExpression condition, string text)
		{
			setConfiguration(config);
			this.condition = condition;
			conditionText = text;
		}

		public XPathExpression getCondition()
		{
			return condition;
		}

		public string getConditionText()
		{
			return conditionText;
		}

		public void setDefaultElementNamespace(string @namespace)
		{
			defaultNamespace = @namespace;
		}

		public string getDefaultElementNamespace()
		{
			return defaultNamespace;
		}

		public void setNamespaceContext(NamespaceResolver resolver)
		{
			namespaceContext = resolver;
		}

		public NamespaceResolver getNamespaceContext()
		{
			return namespaceContext;
		}

		public void setBaseURI(string baseURI)
		{
			this.baseURI = baseURI;
		}

		public string getBaseURI()
		{
			return baseURI;
		}

		public void setTypeReference(TypeReference type)
		{
			typeReference = type;
		}

		public TypeReference getTypeReference()
		{
			return typeReference;
		}

		public void setParameters(IDictionary<StructuredQName, XPathVariable> parameters)
		{
			declaredParams = parameters;
		}

		public IDictionary<StructuredQName, XPathVariable> getParameters()
		{
			return declaredParams;
		}

		public SchemaType getSchemaType()
		{
			// TypeReference.getTarget swaps a SimpleTypeDefinition for its working type if one
			// exists, so this can return the working type rather than the stored definition.
			return (SchemaType)typeReference.getTarget();
		}

		/// <summary>
		/// Resolve any references to other schema components
		/// </summary>
		public override bool fixup(SchemaCompiler compiler)
		{
			SchemaType type = (SchemaType)PreparedSchema.validateReference(typeReference, compiler, false);
			// A null result means the reference could not be validated; the status is recorded as
			// INVALID so the alternative is not used.
			if (type == null)
			{
				setFixupStatus(SchemaValidationStatus.INVALID);
				return false;
			}
			// Only user-defined types need their own fixup; built-in types succeed at once.
			if (type is UserSchemaComponent)
			{
				return ((UserSchemaComponent)type).fixup(compiler);
			}
			return true;
		}

		/// <summary>
		/// Serialize the type alternative as a SCM element
		/// </summary>
		/// <param name="serializer">the serializer to be used</param>
		public void serialize(SchemaModelSerializer serializer)
		{
			serializer.startElement("alternativeType");
			// Namespace bindings are written while the start tag is still open, before any
			// attribute or child.
			serializer.emitNamespaceContext(getNamespaceContext());
			// An alternative without condition text is written with the test "true()".
			serializer.emitAttribute("test", conditionText == null ? "true()" : conditionText);
			serializer.emitAttribute("type", serializer.getTypeLink((SchemaType)typeReference.getTarget()));
			serializer.emitAttribute("defaultNamespace", getDefaultElementNamespace());
			// emitAttribute maps "xml:base" to the XML-namespace attribute name rather than a
			// no-namespace one.
			serializer.emitAttribute("xml:base", getBaseURI());
			serializer.endElement();
		}

		public override Function getComponentAsFunction()
		{
			// Captured by the lambda so that the "implementation" property can return this
			// component.
			TypeAlternative thisTypeAlternative = this;
			CallableDelegate.Lambda lambda = (context, arguments) =>
			{
				string required = arguments[0].head().getStringValue();
				switch (required)
				{
					case "class":
						return StringValue.bmp("Type Alternative");

					case "implementation":
						return new ObjectValue<TypeAlternative>(thisTypeAlternative);

					case "test":
						// Returns a nested property record for the condition, built from its text,
						// namespace context and base URI.
						return makeXPathExpressionPropertyRecord(conditionText, namespaceContext, baseURI);

					case "type definition":
						// Delegates to the target type's own component function.
						return getTypeReference().getTarget().getComponentAsFunction();

					default:
						// Any unrecognised property name yields the empty sequence.
						return EmptySequence.getInstance();
				}
			};
			Callable callable = new CallableDelegate(lambda);
			return new CallableFunction(1, callable, SpecificFunctionType.COMPONENT_FUNCTION_TYPE);
		}

		private readonly XPathExpression condition;
		private readonly string conditionText;
		private NamespaceResolver namespaceContext;
		private string baseURI;
		private string defaultNamespace;
		private IDictionary<StructuredQName, XPathVariable> declaredParams;
		/// <summary>
		/// Remains null until setTypeReference is called; getSchemaType, fixup, serialize and
		/// getComponentAsFunction all dereference it.
		/// </summary>
		private TypeReference typeReference = null;
	}

}
