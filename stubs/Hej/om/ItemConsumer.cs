// Plain stand-in for the core engine's ItemConsumer: something that accepts items one at a time.
namespace Saxon.Hej.om
{
    public delegate void ItemConsumer<T>(T item) where T : Item;
}
