// The namespace Saxon.Eej.om holds no type of this layer: src/Validate.cs (and src/ee/config)
// import it, so it is declared here so that those using directives resolve.
namespace Saxon.Eej.om
{
}
