// The namespace Saxon.Impl.Publican.Lib holds no type of this layer: src/xsltextn/style
// (SaxonTabulateMaps, SaxonWhile) imports it, so it is declared here so that those using
// directives resolve.
namespace Saxon.Impl.Publican.Lib
{
}
