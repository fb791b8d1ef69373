// Plain stand-in for the core engine's Saxon.Hej.s9api.streams namespace: src/ imports it but uses none of its types,
// so this file only declares the namespace.

namespace Saxon.Hej.s9api.streams
{
}
