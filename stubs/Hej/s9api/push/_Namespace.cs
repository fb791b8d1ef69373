// Plain stand-in for the core engine's Saxon.Hej.s9api.push namespace: src/ imports it, but the
// push types it uses (Document, Element, Container) are supplied elsewhere, so this file only
// declares the namespace.

namespace Saxon.Hej.s9api.push
{
}
