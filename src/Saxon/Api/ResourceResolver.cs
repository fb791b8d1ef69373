namespace Saxon.Api
{
    /// <summary>
    /// Resolves a request for a resource (such as a stylesheet module) to the resource, or null if
    /// it leaves the request to the default resolution.
    /// </summary>
    public delegate IResource ResourceResolver(ResourceRequest request);
}
