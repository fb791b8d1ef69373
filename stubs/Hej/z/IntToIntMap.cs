// Plain stand-in for the core engine's IntToIntMap interface: a map from int to int with a default for absent keys.
namespace Saxon.Hej.z
{
    public interface IntToIntMap
    {
        /// <summary>The value for the key, or getDefaultValue() if absent.</summary>
        int get(int key);

        void put(int key, int value);

        int size();

        int getDefaultValue();
    }
}
