// Plain stand-in for the core engine's higher-order-function namespace: three src/ files import it,
// but src/ uses no type of it, so the namespace is only declared.
namespace Saxon.Hej.functions.hof
{
}
