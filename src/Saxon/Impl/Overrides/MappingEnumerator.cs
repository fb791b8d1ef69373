/*
 * Wraps an enumerator and presents each element through a mapping function. Moving and disposing
 * are delegated to the wrapped enumerator, while Reset is unsupported.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Saxon.Impl.Overrides
{
    public class MappingEnumerator<S, T> : IEnumerator<T>
    {
        private readonly IEnumerator<S> baseEnumerator;
        private readonly Func<S, T> mapper;

        public MappingEnumerator(IEnumerator<S> baseEnumerator, Func<S, T> mapper)
        {
            this.baseEnumerator = baseEnumerator;
            this.mapper = mapper;
        }

        /// <inheritdoc />
        public bool MoveNext()
        {
            return baseEnumerator.MoveNext();
        }

        /// <inheritdoc />
        public void Reset()
        {
            // Reset always throws NotSupportedException and never delegates to the wrapped
            // enumerator.
            throw new NotSupportedException();
        }

        object System.Collections.IEnumerator.Current
        {
            get { return Current; }
        }

        public void Dispose()
        {
            baseEnumerator.Dispose();
        }

        public T Current
        {
            // The mapper runs on every read of Current, so reading it twice maps the same element
            // twice.
            get { return mapper(baseEnumerator.Current); }
        }
    }
}
