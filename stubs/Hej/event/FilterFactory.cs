// Plain stand-in for the core engine's FilterFactory: only what src/ uses (a function making a filter).
namespace Saxon.Hej.@event
{
    /// <summary>Makes a filter that passes its output on to the given receiver.</summary>
    public delegate ProxyReceiver FilterFactory(Receiver next);
}
