// The namespace Saxon.Eej.ee.req holds no type of this layer: 8 file(s) of src/ import it, so it is
// declared here so that those using directives resolve.
namespace Saxon.Eej.ee.req
{
}
