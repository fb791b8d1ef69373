// Plain stand-in for the core engine's push-API Element: only the members that src/ calls.
namespace Saxon.Hej.esc
{
    /// <summary>An element under construction.</summary>
    public interface Element : Container
    {
        /// <summary>Adds an attribute (nothing is added if the value is null). Only allowed before any content.</summary>
        Element attribute(string name, string value);

        /// <summary>Adds text content.</summary>
        Element text(string value);
    }
}
