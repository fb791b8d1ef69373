/*
 * Filters the event stream of a schema document, dropping any element whose attributes in the
 * schema versioning namespace rule it out for the compiler's language version. While inside a
 * dropped subtree, each start tag adds one to depthOfHole and each end tag takes one away, so the
 * subtree is skipped up to its matching end. An excluded xs:schema element is itself passed on,
 * but all of its child elements are dropped. Processing instructions and comments are always
 * discarded. Bad attribute values are reported as they occur, and endDocument then throws once,
 * after all of them have been reported.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Singulink.Numerics;
using Saxon.Eej.config;
using Saxon.Hej.@event;
using Saxon.Hej.expr.sort;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.schema.sdoc
{
	/**
     * A filter that processes version control attributes on the xs:schema element and its descendants.
     */
	public class VersionControlFilter : ProxyReceiver
	{
		/// <summary>
		/// Compared with element names to tell whether an excluded element is the schema root,
		/// which is kept rather than dropped.
		/// </summary>
		private static readonly FingerprintedQName XS_SCHEMA = new FingerprintedQName(
																  "xs", NamespaceConstant.SCHEMA, "schema", StandardNames.XS_SCHEMA);

		private readonly SchemaCompiler compiler;
		/// <summary>
		/// Nesting depth inside a skipped subtree, where zero means events are passed on. It is set
		/// to 1 at the excluded element and moves by one on each nested start and end.
		/// </summary>
		private int depthOfHole;
		/// <summary>
		/// Set once an excluded xs:schema element is seen; from then on every start tag is treated
		/// as lying inside the hole.
		/// </summary>
		private bool emptySchemaElement;
		private readonly BigDecimalValue thisVersion;
		private readonly bool isXSD11;
		/// <summary>
		/// Records that some versioning attribute had a bad value, so endDocument can fail only
		/// after every error has been reported.
		/// </summary>
		private bool foundErrors;

		/**
         * Constructor
         * @param compiler the schema compiler
         * @param next the next receiver in the pipeline
         */
		public VersionControlFilter(SchemaCompiler compiler, Receiver next)
			: base(next)
		{
			this.compiler = compiler;
			int version = compiler.getLanguageVersion();
			// Language version 10 gives 1.0 and any other value gives 1.1. The value is parsed
			// with the invariant culture so the decimal point does not depend on the locale.
			thisVersion = new BigDecimalValue(BigDecimal.Parse(((version == 10) ? "1.0" : "1.1").AsSpan(),
				NumberStyles.Number, CultureInfo.InvariantCulture));
			isXSD11 = version == 11;
		}


		/**
         * Open the output stream
         */
		public override void open()
		{
			nextReceiver.open();
		}

		/**
         * Notify the start of an element. The element and its descendants are skipped if its
         * version control attributes exclude it; an excluded xs:schema element is kept but its
         * content is skipped. Otherwise the element is processed as normal.
         */
		public override void startElement(
			/*@NotNull*/ NodeName elemName,
			/*@NotNull*/ SchemaType type,
			/*@NotNull*/ AttributeMap attributes,
			/*@NotNull*/ NamespaceMap namespaces,
			/*@NotNull*/ Location location,
			int properties)
		{
			// The schema element itself stays at depth zero, so its own end tag and any text
			// directly inside it still pass through, while each child start tag adds to the depth
			// here.
			if (emptySchemaElement)
			{
				// we've found a completely empty <xs:schema/> element
				depthOfHole++;
				return;
			}

			if (depthOfHole == 0)
			{
				bool found = false;
				bool foundAttribute = false;

				foreach (AttributeInfo att in attributes)
				{
					NodeName attName = att.getNodeName();
					if (attName.hasURI("http://www.w3.org/2007/XMLSchema-versioning"))
					{
						String localName = attName.getLocalPart();
						try
						{
							switch (localName)
							{
								case "minVersion":
									{
										BigDecimalValue minVersion = parseDecimalValue(att.getValue());
										// minVersion is inclusive. With version 1.1 and
										// minVersion="1.1" the comparison gives 0 and the element
										// is kept; minVersion="1.2" excludes it.
										if (thisVersion.compareTo(minVersion) < 0)
										{
											found = true;
											foundAttribute = true;
										}
										break;
									}
								case "maxVersion":
									{
										BigDecimalValue maxVersion = parseDecimalValue(att.getValue());
										// maxVersion is exclusive. With version 1.1,
										// maxVersion="1.1" excludes the element, while "1.2" keeps
										// it.
										if (thisVersion.compareTo(maxVersion) >= 0)
										{
											found = true;
											foundAttribute = true;
										}
										break;
									}
								case "typeAvailable":
									foreach (StructuredQName name in parseListOfQNames(att.getValue(), namespaces))
									{
										// One unknown type name is enough to exclude the element;
										// this break leaves only the loop over names, not the loop
										// over attributes.
										if (!isAutomaticallyKnownTypeName(name))
										{
											found = true;
											foundAttribute = true;
											break;
										}
									}
									break;
								case "typeUnavailable":
									ISet<StructuredQName> names = parseListOfQNames(att.getValue(), namespaces);
									// Starts by excluding the element and keeps it if any listed
									// name is unknown. It is therefore dropped only when all
									// listed names are known, which includes an empty list.
									found = true;
									foundAttribute = true;
									foreach (StructuredQName name in names)
									{
										if (!isAutomaticallyKnownTypeName(name))
										{
											found = false;
											foundAttribute = false;
											break;
										}
									}
									break;
								case "facetAvailable":
									foreach (StructuredQName name in parseListOfQNames(att.getValue(), namespaces))
									{
										if (!isKnownFacetName(name))
										{
											found = true;
											foundAttribute = true;
											break;
										}
									}
									break;
								case "facetUnavailable":
									ISet<StructuredQName> names2 = parseListOfQNames(att.getValue(), namespaces);
									found = true;
									foundAttribute = true;
									foreach (StructuredQName name in names2)
									{
										if (!isKnownFacetName(name))
										{
											found = false;
											foundAttribute = false;
											break;
										}
									}
									break;
								default:
									compiler.warning("Unrecognized attribute name " + attName, location);
									break;
							}
							// The first attribute that excludes the element stops the attribute
							// scan, so later versioning attributes are neither evaluated nor
							// reported.
							if (foundAttribute)
							{
								break; // ignore other version control attributes
							}
						}
						catch (XPathException ex)
						{
							// The error is recorded and the scan goes on, so an attribute whose
							// value failed does not exclude the element.
							compiler.error("Invalid value for attribute " + attName + ": " + ex.Message, location);
							foundErrors = true;
						}
					}
				}
				if (found)
				{
					if (elemName.Equals(XS_SCHEMA))
					{
						emptySchemaElement = true;
					}
					else
					{
						// The start tag is not forwarded, and because the depth is 1, endElement
						// swallows the matching end tag as well.
						depthOfHole = 1;  // ignore this element and skip its descendants
						return;
					}
				}
				nextReceiver.startElement(elemName, type, attributes, namespaces, location, properties);
			}
			else
			{
				depthOfHole++;
			}
		}

		/**
         * End of element event.
         */

		public override void endElement()
		{
			if (depthOfHole > 0)
			{
				depthOfHole--;
			}
			else
			{
				nextReceiver.endElement();
			}
		}

		/**
         * Character content
         */

		public override void characters(UnicodeString chars, Location locationId, int properties)
		{
			if (depthOfHole == 0)
			{
				nextReceiver.characters(chars, locationId, properties);
			}
		}

		/**
         * PI event.
         */

		public override void processingInstruction(
			String target, UnicodeString data, Location locationId, int properties)
		{
			// no action, PI nodes are ignored in a schema document
		}

		/**
         * comment event
         */

		public override void comment(UnicodeString chars, Location locationId, int properties)
		{
			// no action, comments are not copied while stripping.
		}

		/**
         * Close the output
         */
		public override void endDocument()
		{
			base.endDocument();
			if (foundErrors)
			{
				// Thrown after the end event has been forwarded, once per document, however many
				// attribute values failed.
				throw new XPathException("One or more errors were found in the content of schema versioning attributes");
			}
		}

		private BigDecimalValue parseDecimalValue(string value)
		{
			return (BigDecimalValue)BigDecimalValue.makeDecimalValue(value, true).asAtomic();
		}

		private ISet<StructuredQName> parseListOfQNames(string value, NamespaceResolver resolver)
		{
			ISet<StructuredQName> result = new HashSet<StructuredQName>(4);
			// Tokens are separated by whitespace, and duplicate names collapse in the set.
			// Prefixes are resolved against the element's namespace map.
			Whitespace.Tokenizer tok = new Whitespace.Tokenizer(StringView.tidy(value));
			StringValue token;
			while ((token = (StringValue)tok.next()) != null)
			{
				StructuredQName name = StructuredQName.fromLexicalQName(token.getStringValue(), true, false, resolver);
				result.Add(name);
			}

			return result;
		}

		private bool isKnownFacetName(StructuredQName name)
		{
			string local = name.getLocalPart();
			if (name.hasURI(NamespaceConstant.SCHEMA))
			{
				// Names in the schema namespace are checked against the facet list for the current
				// version. In the Saxon namespace only preprocess counts, and a name in any other
				// namespace is unknown.
				return Facet.isFacetName(local, isXSD11 ? 11 : 10);
			}
			if (name.hasURI(NamespaceConstant.SAXON))
			{
				return "preprocess".Equals(local);
			}
			return false;
		}

		private bool isAutomaticallyKnownTypeName(StructuredQName name)
		{
			int fingerprint = StandardNames.getFingerprint(name.getURI(), name.getLocalPart());
			// A result of -1 means the name is not a standard name. xs:error counts as known only
			// for version 1.1.
			return fingerprint != -1 &&
				   BuiltInType.getSchemaType(fingerprint) != null &&
				   (isXSD11 || fingerprint != StandardNames.XS_ERROR);
		}
	}
}
