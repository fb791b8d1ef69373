// Plain stand-in for the core engine's SymbolicName: only the members that src/ calls.
using Saxon.Hej.om;

namespace Saxon.Hej.trans
{
    /// <summary>
    /// The name of a component in a package: its kind (an element fingerprint such as that of
    /// xsl:key) and its QName; functions also have an arity (see F).
    /// </summary>
    public class SymbolicName
    {
        private readonly int kind;
        private readonly StructuredQName name;

        public SymbolicName(int kind, StructuredQName name)
        {
            this.kind = kind;
            this.name = name;
        }

        public StructuredQName getComponentName()
        {
            return name;
        }

        public override bool Equals(object obj)
        {
            return obj is SymbolicName s && s.GetType() == GetType() && s.kind == kind && s.name.Equals(name) &&
                   (!(s is F f) || f.getArity() == ((F)this).getArity());
        }

        public override int GetHashCode()
        {
            return kind ^ name.GetHashCode();
        }

        public override string ToString()
        {
            return name.getDisplayName();
        }

        /// <summary>The symbolic name of a function: name and arity.</summary>
        public class F : SymbolicName
        {
            private readonly int arity;

            public F(StructuredQName name, int arity) : base(StandardNames.XSL_FUNCTION, name)
            {
                this.arity = arity;
            }

            public int getArity()
            {
                return arity;
            }

            public override int GetHashCode()
            {
                return base.GetHashCode() ^ arity;
            }

            public override string ToString()
            {
                return getComponentName().getDisplayName() + "#" + arity;
            }
        }
    }
}
