// Plain stand-in: src/ names Saxon.Hej.value.Sequence only in unused `using` aliases
// (src/xsltextn/style/SaxonImportQuery.cs, SaxonTabulateMaps.cs, SaxonWhile.cs). The engine's
// sequence interface is Saxon.Hej.om.Sequence; a type of the same name here would make `Sequence`
// ambiguous in every file importing both namespaces, so only an empty namespace is declared for the aliases.
namespace Saxon.Hej.value.Sequence
{
}
