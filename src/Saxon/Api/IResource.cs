namespace Saxon.Api
{
    /// <summary>A resource delivered by a ResourceResolver.</summary>
    public interface IResource
    {
        /// <summary>The resource as an XDM item, or null if it is not available as one.</summary>
        XdmValue GetXdmItem();
    }
}
