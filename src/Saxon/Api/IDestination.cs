namespace Saxon.Api
{
    /// <summary>Somewhere the result of a transformation can be sent: it supplies the engine's destination.</summary>
    public interface IDestination
    {
        /// <summary>The engine's destination that receives the result.</summary>
        Saxon.Hej.s9api.Destination UnderlyingDestination { get; }
    }
}
