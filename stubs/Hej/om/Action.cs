// Plain stand-in for the core engine's Action: a deferred piece of work with no arguments and no result.
namespace Saxon.Hej.om
{
    public delegate void Action();
}
