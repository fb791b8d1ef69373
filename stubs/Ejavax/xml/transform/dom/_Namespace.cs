// Plain stand-in for the runtime namespace Ejavax.xml.transform.dom: src/ imports it but uses none of its types, so
// it is only declared here, to exist.
namespace Saxon.Ejavax.xml.transform.dom
{
}
