using Saxon.Hej.om;
using Saxon.Hej.trans;
namespace Saxon.Eej.ee.schema.sdoc {


    public abstract class AnnotationParent : SchemaElement
    {
        public AnnotationParent()
        {
            // default constructor
        }

        /**
         * Validate this schema element.
         *
         * @param compiler the schema compiler
         * @throws SchemaException if a schema compile-time error in the schema.
         */

        public override void validate(SchemaCompiler compiler)
        {
            // These elements may contain nothing but an annotation.
            checkOnlyChildIsAnnotation();
        }
    }
}
