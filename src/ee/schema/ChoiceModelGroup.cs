using Saxon.Hej.tree.util;
using Saxon.Hej.om;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.schema {
    /**
     * Represents a compositor schema component of type choice
     */

    public class ChoiceModelGroup : ModelGroup {
        /// <summary>
        /// A choice can match nothing if any one of its branches can match nothing; an empty choice
        /// is not emptiable.
        /// </summary>
        public override bool isEmptiable() {
            foreach (Particle p in contentModel) {
                if (p.isEmptiable()) {
                    return true;
                }
            }
            return false;
        }

        /**
         * Ask whether, given the known contents of the containing Particle and ModelGroup,
         * the compositor is redundant, for example <code>{@literal <xs:choice>*</xs:choice>}</code>.
         * If this method returns true, then in all cases where the method returns true,
         * the compositor can be suppressed without affecting the schema semantics
         *
         * @param container the containing group, if any
         * @return true if the choice has no more than one particle, or if the container is itself a choice
         */

        public override bool isPointless(ModelGroup container) {
            // With zero or one particle there is nothing to choose, and a choice nested directly
            // in a choice adds no alternatives.
            return contentModel.Count == 0 ||
                    contentModel.Count == 1 ||
                    container is ChoiceModelGroup;
        }

        public override void markVulnerableSubParticles(bool isRepeatable) {
            // When the group repeats, every direct particle is vulnerable; nested groups are then
            // checked whatever the repetition.
            if (isRepeatable) {
                foreach (Particle p in contentModel) {
                    p.setVulnerable(true);
                }
            }
            foreach (Particle p in contentModel) {
                if (p is ModelGroupParticle) {
                    p.markVulnerableSubParticles();
                }
            }
        }

        /**
         * Validate the group (not checking for EPDC!)
         *
         * @param compiler the schema compiler
         */

        public override bool validate(SchemaCompiler compiler) {
            // The argument false is passed through to containsAll; any xs:all found makes the
            // group invalid before the shared checks run.
            if (containsAll(false)) {
                compiler.error("An <xs:choice> model group must not contain an <xs:all> model group", this);
                return false;
            }
            return base.validate(compiler);
        }

        public override string getCompositorName() {
            return "choice";
        }

        public ChoiceModelGroup() {
        }

    }
}
