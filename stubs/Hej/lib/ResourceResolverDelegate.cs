// Plain stand-in for the core engine's ResourceResolverDelegate: only the members that src/ calls.
using System;
using Saxon.Ejavax.xml.transform;

namespace Saxon.Hej.lib
{
    /// <summary>A resource resolver made from a function.</summary>
    public class ResourceResolverDelegate : JJ_ResourceResolver
    {
        private readonly Func<JJ_ResourceRequest, Source> function;

        public ResourceResolverDelegate(Func<JJ_ResourceRequest, Source> function)
        {
            this.function = function;
        }

        public Source resolve(JJ_ResourceRequest request)
        {
            return function(request);
        }
    }
}
