// Plain stand-in for the core engine's s9api Action delegate: only the members that src/ calls.

namespace Saxon.Hej.s9api
{
    /// <summary>An action with no arguments and no result (run, for example, when a transformer is closed).</summary>
    public delegate void Action();
}
