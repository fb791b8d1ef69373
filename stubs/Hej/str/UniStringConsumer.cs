// Plain stand-in for the core engine's UniStringConsumer interface: something that accepts strings one piece at a time.
namespace Saxon.Hej.str
{
    public interface UniStringConsumer
    {
        /// <summary>Takes the next piece of the output.</summary>
        UniStringConsumer accept(UnicodeString chars);
    }
}
