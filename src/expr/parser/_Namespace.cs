// The namespace Saxon.Eej.expr.parser holds no type of this layer: src/expr/QueryLibraryImpl.cs
// imports it, so it is declared here so that the using directive resolves.
namespace Saxon.Eej.expr.parser
{
}
