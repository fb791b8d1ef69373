// Plain stand-in for the core engine's expr.visit namespace: src/ imports it (using) but uses none of
// its types, so the declaration alone is enough for that using directive to compile.
namespace Saxon.Hej.expr.visit
{
}
