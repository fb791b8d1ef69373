using Saxon.Eej.config;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.schema.sdoc
{
	/**
	 * A class representing an element on a schema document whose name has not been
	 * recognized by the schema processor. If the element is encountered during compilation
	 * of a schema document, the processor will signal an error (unless processContents="skip")
	 * only if it does not have a xs:fallback child. If there is one or more xs:fallback child
	 * elements, then these elements will be deemed to have validated if any one of them has
	 * validated.
	 */

	public class UnknownElement : SchemaElement
	{
		/**
		 * Create an UnknownElement
		 */

		public UnknownElement()
		{
		}

		/**
		 * Prepare the attribute list for this element
		 */
		protected internal override void prepareAttributes()
		{
			// no action
		}

		/**
		 * Validate
		 */
		public override void validateSubtree(SchemaCompiler compiler)
		{
			// no action
		}

		/**
		 * Validate
		 */

		public override void validate(SchemaCompiler compiler)
		{
			// no action for unrecognized element
		}
	}

}
