/*
 * Checks an xs:annotation element: id is its only permitted attribute, and validate accepts only
 * documentation and appinfo children, reporting any other child through illegalElement.
 */
using Saxon.Hej.om;

namespace Saxon.Eej.ee.schema.sdoc
{
	/// <summary>
	/// An XSD annotation element in the schema
	/// </summary>
	public class XSDAnnotation : SchemaElement 
	{
		public XSDAnnotation() {}

		protected internal override void prepareAttributes()
		{
			AttributeMap atts = attributes();
			string[] allowed = { "id" };
			allowAttributes(atts, allowed);
			processId();
		}

		public override void validate(SchemaCompiler compiler) 
		{
			foreach (NodeInfo child in children()) 
			{
				switch(child.getFingerprint()) 
				{
					case StandardNames.XS_DOCUMENTATION:
					case StandardNames.XS_APPINFO:
						break;

				 	default:
						illegalElement(child);
						break;
				}
			}
		}
	}
}
