// The namespace Saxon.Eej.value holds no type of this layer: src/Validate.cs (and src/ee/config)
// import it, so it is declared here so that those using directives resolve.
namespace Saxon.Eej.value
{
}
