using Saxon.Hej.type;
using System;

namespace Saxon.Eej.ee.schema
{
    public class MissingComponentExceptionImpl : MissingComponentException
	{
		private readonly ComponentReference reference;

		/// <summary>
		/// The base message tolerates a reference with no target name and then shows an empty name.
		/// </summary>
		public MissingComponentExceptionImpl(ComponentReference @ref) :
            base("Unresolved reference to schema component " + (@ref.getTargetComponentName() == null ? "" : @ref.getTargetComponentName().getDisplayName()))
		
		{
			this.reference = @ref;
		}

		/// <summary>
		/// Get the ComponentReference to the missing component
		/// </summary>
		/// <returns>the reference that could not be resolved</returns>

		public ComponentReference getComponentReference()
		{
			return reference;
		}

		/// <summary>
		/// Get the message describing the error
		/// </summary>
		/// <returns>A message describing the missing component</returns>

		public override String getMessage()
		{
            // Any failure while building the detailed message falls back to the simpler message
            // given to the constructor, so reporting the error cannot itself throw.
            try
            {
                String symbol = SymbolSpace.getSymbolSpaceName(reference.getSymbolSpace());
                String name = reference.getTargetComponentName().getEQName();
                bool overriding = reference.getSystemId().EndsWith("override.xsl");
                return ("The schema contains an unresolved reference to " + symbol + ' ' + name
                        + " at line " + reference.getLineNumber() + " in " + reference.getSystemId());
            } catch (Exception e) {
                return base.Message;
            }
		}
	}
}
