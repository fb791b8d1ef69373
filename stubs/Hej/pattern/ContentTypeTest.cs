// Plain stand-in for the core engine's ContentTypeTest: only the members that src/ uses.
using Saxon.Hej.om;
using Saxon.Hej.type;

namespace Saxon.Hej.pattern
{
    /// <summary>A node test on the kind and type annotation of a node, such as element(*, T).</summary>
    public class ContentTypeTest : NodeTest
    {
        private readonly int kind;
        private readonly SchemaType schemaType;
        private readonly Configuration config;
        private readonly bool nillable;

        public ContentTypeTest(int nodeKind, SchemaType schemaType, Configuration config, bool nillable)
        {
            kind = nodeKind;
            this.schemaType = schemaType;
            this.config = config;
            this.nillable = nillable;
        }

        public override UType getUType()
        {
            return uTypeOfKind(kind);
        }

        public override bool matches(int nodeKind, NodeName name, SchemaType annotation)
        {
            if (nodeKind != kind)
            {
                return false;
            }
            // the annotation must be the required type or derived from it
            for (SchemaType t = annotation; t != null; t = t.getBaseType())
            {
                if (t == schemaType)
                {
                    return true;
                }
            }
            return false;
        }

        public override int getPrimitiveType()
        {
            return kind;
        }

        public override SchemaType getContentType()
        {
            return schemaType;
        }

        public override bool isNillable()
        {
            return nillable;
        }
    }
}
