// Plain stand-in for the core engine's ordered list of function libraries: only the members that src/ uses.
using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.trans;

namespace Saxon.Hej.functions
{
    /// <summary>A list of function libraries searched in order: the first library that knows a function binds it.</summary>
    public class FunctionLibraryList : FunctionLibrary
    {
        private readonly List<FunctionLibrary> libraryList = new List<FunctionLibrary>();

        /// <summary>Add a library at the end of the list (a null library is ignored); returns its position.</summary>
        public int addFunctionLibrary(FunctionLibrary library)
        {
            if (library == null)
            {
                return -1;
            }
            libraryList.Add(library);
            return libraryList.Count - 1;
        }

        public IList<FunctionLibrary> getLibraryList()
        {
            return libraryList;
        }

        public virtual bool isAvailable(SymbolicName.F functionName, int languageLevel)
        {
            foreach (FunctionLibrary lib in libraryList)
            {
                if (lib.isAvailable(functionName, languageLevel))
                {
                    return true;
                }
            }
            return false;
        }

        public virtual Expression bind(SymbolicName.F functionName, Expression[] staticArgs, StaticContext env, IList<string> reasons)
        {
            foreach (FunctionLibrary lib in libraryList)
            {
                Expression call = lib.bind(functionName, staticArgs, env, reasons);
                if (call != null)
                {
                    return call;
                }
            }
            return null;
        }

        public virtual Function getFunctionItem(SymbolicName.F functionName, StaticContext staticContext)
        {
            foreach (FunctionLibrary lib in libraryList)
            {
                Function fn = lib.getFunctionItem(functionName, staticContext);
                if (fn != null)
                {
                    return fn;
                }
            }
            return null;
        }

        public virtual FunctionLibrary copy()
        {
            FunctionLibraryList fll = new FunctionLibraryList();
            foreach (FunctionLibrary lib in libraryList)
            {
                fll.addFunctionLibrary(lib.copy());
            }
            return fll;
        }
    }
}
