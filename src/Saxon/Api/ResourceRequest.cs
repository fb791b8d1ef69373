using System;

namespace Saxon.Api
{
    /// <summary>A request for a resource, passed to a ResourceResolver: its URI and what kind of resource it is.</summary>
    public class ResourceRequest
    {
        /// <summary>The absolute URI of the resource.</summary>
        public Uri Uri { get; set; }

        /// <summary>The nature of the resource, such as the XSLT namespace for a stylesheet module.</summary>
        public string Nature { get; set; }
    }
}
