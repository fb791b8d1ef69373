using Saxon.Eej.config;
using Saxon.Hej;
using Saxon.Hej.functions;
using Saxon.Hej.query;

namespace Saxon.Eej.expr
{
	/// <summary>
	/// A static query context that can hold a library of extension functions.
	/// </summary>
	public class StaticQueryContextPE : StaticQueryContext
	{
		/// <summary>
		/// Null until a library is set; the getter then returns null.
		/// </summary>
		private FunctionLibrary extensionFunctionLibrary;

		/// <summary>
		/// Create the static query context
		/// </summary>
		/// <param name="config">the configuration</param>
		public StaticQueryContextPE(Configuration config) : base(config)
		{
		}

		/// <summary>
		/// Create the static query context
		/// </summary>
		/// <param name="config">the configuration</param>
		/// <param name="initialize">whether the context is to be initialized</param>
		public StaticQueryContextPE(ProfessionalConfiguration config, bool initialize) : base(config, initialize)
		{
		}

		/// <summary>
		/// Set the library of extension functions
		/// </summary>
		/// <param name="library">the extension function library</param>
		public void setExtensionFunctionLibrary(FunctionLibrary library)
		{
			// Replaces any library set before; passing null clears it.
			extensionFunctionLibrary = library;
		}

		/// <summary>
		/// Get the library of extension functions
		/// </summary>
		/// <returns>the extension function library, or null if none has been set</returns>
		public override FunctionLibrary getExtensionFunctionLibrary()
		{
			return extensionFunctionLibrary;
		}
	}
}
