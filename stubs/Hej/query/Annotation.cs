// Plain stand-in for the core engine's function Annotation: only the members that src/ uses.
using System.Collections.Generic;
using Saxon.Hej.om;
using Saxon.Hej.value;

namespace Saxon.Hej.query
{
    /// <summary>An annotation of a function declaration (such as %updating), with its parameters.</summary>
    public class Annotation
    {
        /// <summary>The name of the XQuery Update annotation %updating.</summary>
        public static readonly StructuredQName UPDATING = new StructuredQName("", "http://www.w3.org/2012/xquery", "updating");

        private readonly StructuredQName qName;
        private readonly List<AtomicValue> annotationParameters = new List<AtomicValue>();

        public Annotation(StructuredQName name)
        {
            qName = name;
        }

        public StructuredQName getAnnotationQName()
        {
            return qName;
        }

        public IList<AtomicValue> getAnnotationParameters()
        {
            return annotationParameters;
        }
    }
}
