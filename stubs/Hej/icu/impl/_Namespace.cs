// Plain stand-in for the core engine's Saxon.Hej.icu.impl namespace: src/ imports it but uses none of its types,
// so this file only declares the namespace.

namespace Saxon.Hej.icu.impl
{
}
