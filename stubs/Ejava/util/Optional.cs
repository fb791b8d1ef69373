// Plain stand-in for the runtime's java.util.Optional: only the members that src/ calls.
using System.Collections.Generic;

namespace Saxon.Ejava.util
{
    /// <summary>
    /// A value that may be absent. Two optionals are equal when both are empty or both hold equal
    /// values.
    /// </summary>
    public sealed class Optional<T>
    {
        private readonly bool present;
        private readonly T value;

        private Optional(bool present, T value)
        {
            this.present = present;
            this.value = value;
        }

        public static Optional<T> empty()
        {
            return new Optional<T>(false, default(T));
        }

        public static Optional<T> of(T value)
        {
            if (value == null)
            {
                throw new Saxon.Ejava.lang.NullPointerException("Optional.of(null)");
            }
            return new Optional<T>(true, value);
        }

        public bool isPresent()
        {
            return present;
        }

        /// <summary>The value; throws NoSuchElementException when empty.</summary>
        public T get()
        {
            if (!present)
            {
                throw new NoSuchElementException("No value present");
            }
            return value;
        }

        public override bool Equals(object obj)
        {
            return obj is Optional<T> other && present == other.present
                   && (!present || EqualityComparer<T>.Default.Equals(value, other.value));
        }

        public override int GetHashCode()
        {
            return present ? EqualityComparer<T>.Default.GetHashCode(value) : 0;
        }
    }
}
