// Plain stand-in for the core engine's ComponentDeclaration: only the members that src/ uses.
namespace Saxon.Hej.style
{
    /// <summary>A top-level declaration of a stylesheet module: the element that declares it and the module it is in.</summary>
    public class ComponentDeclaration
    {
        private readonly StyleElement sourceElement;

        public StyleElement getSourceElement()
        {
            return sourceElement;
        }
    }
}
