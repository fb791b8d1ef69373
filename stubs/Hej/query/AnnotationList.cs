// Plain stand-in for the core engine's AnnotationList: only the members that src/ uses.
using System.Collections;
using System.Collections.Generic;

namespace Saxon.Hej.query
{
    /// <summary>An immutable list of annotations.</summary>
    public class AnnotationList : IEnumerable<Annotation>
    {
        public static readonly AnnotationList EMPTY = new AnnotationList(new List<Annotation>());

        private readonly List<Annotation> list;

        public AnnotationList(List<Annotation> list)
        {
            this.list = list;
        }

        public static AnnotationList singleton(Annotation annotation)
        {
            return new AnnotationList(new List<Annotation> { annotation });
        }

        public IEnumerator<Annotation> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
