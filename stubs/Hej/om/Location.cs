// Plain stand-in: src/ names Saxon.Hej.om.Location only in an unused `using` alias (src/serialize/XMLIndenterPE.cs).
// The engine's location type is Saxon.Hej.s9api.Location. An empty namespace of that name is enough for the
// alias to resolve; a type here would make `Location` ambiguous in every file importing both om and s9api.
// (Inside namespace Saxon.Hej.om, write s9api.Location.)
namespace Saxon.Hej.om.Location
{
}
