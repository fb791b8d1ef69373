using Saxon.Eej.expr.parser;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.om;
using Saxon.Hej.query;

namespace Saxon.Eej.expr
{
	/// <summary>
	/// A library containing all the declarations of functions and variables in a query module.
	/// (This does not include functions in user-defined XSLT packages that happen to be called
	/// from the query.)
	/// </summary>

	public class QueryLibraryImpl : QueryLibrary
	{
		/// <summary>
		/// Create the QueryLibrary
		/// </summary>
		/// <param name="sqc">the static context</param>
		public QueryLibraryImpl(StaticQueryContext sqc) : base(sqc)
		{
		}

		/// <summary>
		/// <para>Copy exported components to their home library.</para>
		/// <para>This method is called during the link-editing
		/// process</para>
		/// </summary>
		public override void link(QueryModule importer)
		{
			// Copy function declarations
			foreach (XQueryFunction compiledFunction in getGlobalFunctionLibrary().getFunctionDefinitions())
			{
				// Functions are declared in the top-level module, not the importer, so every
				// module of the query can see them.
				importer.getTopLevelModule().getGlobalFunctionLibrary().declareFunction(compiledFunction);
			}

			// Copy exported global variables
			foreach (GlobalVariable compiledVariable in getImportedGlobalVariables())
			{
				// A copy is made for the importer rather than declaring the compiled variable
				// itself; it keeps the kind (param or variable), type, body and source location.
				GlobalVariable qgVariable;
				if (compiledVariable is GlobalParam)
				{
					qgVariable = new GlobalParam();
				}
				else
				{
					qgVariable = new GlobalVariable();
				}

				qgVariable.setPackageData(importer.getPackageData());
				qgVariable.setVariableQName(compiledVariable.getVariableQName());
				qgVariable.setRequiredType(compiledVariable.getRequiredType());
				qgVariable.setBody(compiledVariable.getBody());
				qgVariable.setLineNumber(compiledVariable.getLineNumber());
				qgVariable.setColumnNumber(compiledVariable.getColumnNumber());
				qgVariable.setSystemId(compiledVariable.getSystemId());
				// Links the copy back to the compiled variable it was made from.
				qgVariable.setOriginalVariable(compiledVariable);
				importer.declareVariable(qgVariable);
			}
		}

	}

}
