/*
 * Sets up on-the-fly checking of unique, key and keyref identity constraints as watches managed by
 * a WatchManager. setElementDeclaration turns each constraint on a declaration into a selector
 * watch held in a pending list, and links each key or unique watch to the keyref watches that
 * refer to it. addPrearrangedWatches later hands the pending watches to the manager and empties
 * the list. setPipelineConfiguration makes sure an XPath context exists, creating a schema-aware
 * Controller when the pipeline has none.
 */
using System;
using System.Collections.Generic;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.regex;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.tree;
using Saxon.Hej.tree.jiter;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Eej.ee.schema;
using Saxon.Eej.ee.stream.watch;
using Saxon.Ejava.lang;
using Saxon.Ejava.util;
using Saxon.Ejava.util.function;
using Predicate = System.Predicate<object>;
using Thread = System.Threading.Thread;


namespace Saxon.Eej.ee.validate
{
    ////
    //// This class performs on-the-fly validation of uniqueness and keyref constraints.
    ////

    public class ConstraintChecker: WatchManager
    {
        /*@Nullable*/
        private ValidationContext validationContext;

        /// <summary>
        /// Watches built for the current declaration but not yet registered; addPrearrangedWatches
        /// empties it.
        /// </summary>
        private readonly IList<Watch> prearrangedWatches = new List<Watch>(4);

        public ConstraintChecker(PipelineConfiguration pipe)
            : base(pipe)
        {
        }


        public void setValidationContext(ValidationContext vc)
        {
            this.validationContext = vc;
        }


        /*@Nullable*/public ValidationContext getValidationContext()
        {
            return validationContext;
        }

        public override void setPipelineConfiguration(PipelineConfiguration pipe)
        {
            base.setPipelineConfiguration(pipe);
            Controller controller = pipe.getController();
            // Without a controller, a schema-aware one is created and stored on the pipeline, so
            // later calls find and reuse it.
            if (controller == null) {
                controller = new Controller(getPipelineConfiguration().getConfiguration());
                controller.getExecutable().setSchemaAware(true);
                getPipelineConfiguration().setController(controller);
            }
            XPathContextMajor context = controller.newXPathContext();
            setXPathContext(context);
        }

        /**
         * Prepare watches for constraints on a particular element declaration
         * @param decl the element declaration
         */

        public void setElementDeclaration(ElementDecl decl) {
	        // Keyref watches are made first, so the key and unique loop below can find them among
	        // the pending watches.
	        foreach (IdentityConstraintReference icRef in decl.getIdentityConstraints()) {
		        IdentityConstraint ic = (IdentityConstraint) icRef.getTarget();
		        if (ic is KeyRef) {
			        RefSelectorWatch rwatch = new RefSelectorWatch(this, (KeyRef)ic);
			        prearrangedWatches.Add(rwatch);
		        }
	        }

	        foreach (IdentityConstraintReference icRef in decl.getIdentityConstraints()) {
		        IdentityConstraint ic = (IdentityConstraint)icRef.getTarget();
		        if (ic is Unique || ic is Key) {
			        KeySelectorWatch kwatch = new KeySelectorWatch(this, ic);
			        prearrangedWatches.Add(kwatch);

			        // Scans both the already active watches and the pending ones, linking every
			        // keyref whose target name equals this constraint's name to the new key watch.
			        var allWatches = 
				        new ConcatenatingIterator<Watch>(watchList.GetEnumerator(),
					        new Supplier<IEnumerator<Watch>>(() => prearrangedWatches.GetEnumerator())
			        );
			        while (allWatches.MoveNext()) {
				        Watch w = allWatches.Current;
				        if (w is RefSelectorWatch && ((KeyRef)((RefSelectorWatch)w).getIdentityConstraint()).getTargetComponentName().Equals(ic.getConstraintName())) {
					        kwatch.addKeyRef((RefSelectorWatch)w);
				        }
			        }
		        }
	        }
        }

        /// <summary>
        /// Registers each pending watch, then clears the list so no watch is added twice.
        /// </summary>
        protected internal override void addPrearrangedWatches() {
            foreach (var watch in prearrangedWatches) {
                addWatch(watch, true);
            }
            prearrangedWatches.Clear();
        }
    }

}
