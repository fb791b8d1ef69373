using System;
using Saxon.Eej.trans;

namespace Saxon.Eej.ee.schema
{

    /// <summary>
    /// A sequence model group: its particles must appear in the order given.
    /// </summary>
    public class SequenceModelGroup : ModelGroup
    {
        /**
         * Determine whether this particle is emptiable (can match an empty sequence of elements). This
         * information is used for several streaming checks
         * @return true if this particle is emptiable
         */
        
        public override bool isEmptiable()
        {
            // A sequence is emptiable only if every particle is emptiable. An empty sequence is
            // therefore always emptiable.
            foreach (Particle p in contentModel)
            {
                if (!p.isEmptiable())
                {
                    return false;
                }
            }
            return true;
        }

        /**
         * Determine whether the ModelGroup is "pointless" in the sense of XSD naming rules
         * @param container The containing ModelGroup (if any), this ModelGroup is pointless if it has contents
         *                  other than the ModelGroup in question, or if it occurs under an xs:sequence
         * @return true true if the ModelGroup is pointless
         */
        
        public override bool isPointless(ModelGroup container)
        {
            // A group with zero or one particle adds no structure. A sequence inside a sequence
            // can be flattened into its parent.
            return contentModel.Count == 0 || 
                contentModel.Count == 1 ||
                container is SequenceModelGroup;
        }

        /**
         * Check that this model group meets XSD's Schema Component Constraints. In
         * particular, it can only contain an xsd:all model group if minOccurs and maxOccurs
         * are both 1.
         * @param compiler provides access to error-reporting, and also to the issue-warnings
         *                 option, which can be ignored on this component.
         */
        
        public override bool validate(SchemaCompiler compiler)
        {
            // This check runs before the base validation and stops at the first error.
            if (containsAll(false))
            {
                compiler.error("An <xs:sequence> model group must not contain an <xs:all> model group", this);
                return false;
            }
            return base.validate(compiler);
        }

        public override String getCompositorName()
        {
            return "sequence";
        }
    }
}
