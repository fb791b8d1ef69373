// Plain stand-in for the core engine's Saxon.Dotnet namespace: src/ imports it but uses none of its types,
// so this file only declares the namespace.

namespace Saxon.Dotnet
{
}
