// Plain stand-in: src/ names Saxon.Hej.type.SequenceType only in an unused `using` alias
// (src/ee/validate/CompactStringValue.cs). The engine's sequence type is Saxon.Hej.value.SequenceType;
// a type of the same name here would make `SequenceType` ambiguous in every file importing both
// namespaces, so only an empty namespace is declared for the alias.
namespace Saxon.Hej.type.SequenceType
{
}
