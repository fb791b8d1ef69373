using System;
using System.Collections.Generic;
using Saxon.Eej.ee.stream;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.style;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.ee.trans
{
    /// <summary>
    /// A TemplateRule represents a set of template rules with the same precedence, priority, and mode
    /// </summary>
    public class TemplateRuleEE : TemplateRule
    {
        private bool declaredStreamable;
        private TemplateRuleInitializer initializer;

        private ee.stream.ComponentInversion inversion; // Streaming support

        /// <summary>
        /// Constructor - usually the setter methods are called to set appropriate
        /// attribute values.
        /// </summary>

        public TemplateRuleEE()
        {
        }


        /// <summary>
        /// Say whether this template rule is declared streamable
        /// </summary>
        /// <param name="streamable">true if the template rule is declared streamable</param>

        public override void setDeclaredStreamable(bool streamable)
        {
            declaredStreamable = streamable;
        }

        /// <summary>
        /// Ask whether this template rule is declared streamable
        /// </summary>
        /// <returns>true if the template rule is declared streamable</returns>

        public override bool isDeclaredStreamable()
        {
            return declaredStreamable;
        }

        /// <summary>
        /// Set a TemplateRuleInitializer that can be called to initialize the template rule, providing
        /// the body is not already initialized.
        /// </summary>
        /// <param name="initializer">the initializer</param>

        public void setInitializer(TemplateRuleInitializer initializer)
        {
            this.initializer = initializer;
        }

        /// <summary>
        /// Get the TemplateRuleInitializer associated with this template rule, if any
        /// </summary>
        /// <returns>the initializer</returns>

        public TemplateRuleInitializer getInitializer()
        {
            return initializer;
        }

        /// <summary>
        /// Only the first initializer is kept; later calls leave it unchanged.
        /// </summary>
        public override void prepareInitializer(Compilation compilation, ComponentDeclaration decl, StructuredQName modeName)
        {
            if (getInitializer() == null)
            {
                setInitializer(new TemplateRuleInitializer(compilation, decl, modeName));
            }
        }

        /// <summary>
        /// Initialize the template rule: this means constructing the body of the template rule
        /// if the body was not initialized at compile time.
        /// </summary>
        /// <exception cref="XPathException">if any failure occurs</exception>

        public override void initialize()
        {
            // Under the lock, the body is built at most once. Clearing the initializer afterwards
            // makes later calls do nothing. If init throws, the initializer is not cleared, but
            // its own firstTime flag stops a second attempt.
            lock (this)
            {
                if (initializer != null)
                {
                    initializer.init();
                    initializer = null;
                }
            }
        }
        
        public override TemplateRule copy()
        {
            TemplateRule tr2 = new TemplateRuleEE();
            // A rule that is not yet complete cannot be copied now, so the empty copy is recorded
            // in slaveCopies, to be filled in later.
            if (body == null || matchPattern==null)
            {
                slaveCopies.Add(tr2);
            }
            else
            {
                copyTo(tr2);
            }
            return tr2;
        }

        
        /// <summary>
        /// Determine whether this template rule is streamable.
        /// </summary>
        /// <param name="reasons">if non-null, a list of strings used to return reasons for failure</param>
        /// <returns>true if the template is streamable</returns>

        public bool isActuallyStreamable(IList<String> reasons)
        {
            // The checks run in order and stop at the first failure, so at most one structural
            // reason is reported before the posture analysis.
            if (matchPattern == null)
            {
                if (reasons != null)
                {
                    reasons.Add("There is no match pattern");
                }
                return false;
            }
            if (!matchPattern.isMotionless())
            {
                if (reasons != null)
                {
                    reasons.Add("The match pattern is not motionless");
                }
                return false;
            }
            if (body == null)
            {
                if (reasons != null)
                {
                    reasons.Add("The template has no body");
                }
                return false;
            }

            ContextItemStaticInfoEE cisInfo = (ContextItemStaticInfoEE) body.getConfiguration().makeContextItemStaticInfo(
                    matchPattern.getItemType(), false);
            // Any pattern that may match nodes, document nodes included, is analysed with a
            // striding context. Only patterns that match atomic or function items get a grounded
            // context.
            if (matchPattern.getItemType().getUType().overlaps(UType.ANY_NODE))
            {
                // new in 9.6 - no longer treat "/" patterns as grounded - better to find out and
                // fall back to "foot-shooting" than to assume it won't be used when it will.
                cisInfo.setContextPostureStriding();
            }
            else
            {
                cisInfo.setContextPostureGrounded();
            }

            PostureAndSweep sa = Streamability.getStreamability(body, cisInfo, reasons);
            // Streamable only when the body's result is grounded, meaning it cannot contain
            // streamed nodes.
            if (sa.getPosture() == Posture.GROUNDED)
            {
                return true;
            }
            if (reasons != null)
            {
                reasons.Add("The result of the template rule can contain streamed nodes");
            }
            return false;
        }

        

        /**
         * Generate an Inversion
         */

        public void makeInversion()
        {
            // The inversion is built once and cached; the streamability result passed to invert is
            // computed at that point.
            if (inversion == null)
            {
                ee.stream.ComponentInversion inv = new ee.stream.ComponentInversion(getBody());
                inv.setStackFrame(getStackFrameMap());
                inv.invert(isActuallyStreamable(null));
                inversion = inv;
            }
        }



        /**
         * Get the Inversion if there is one
         *
         * @return the inversion
         */

        public ee.stream.ComponentInversion getInversion()
        {
            if (inversion == null)
            {
                makeInversion();
            }
            return inversion;
        }
    }
}
