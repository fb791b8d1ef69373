/*
 * Finishes building a template rule's body after compilation, the first time it is needed. The
 * first init call compiles the template, type-checks and optimizes the body for the template's
 * mode, and binds component references and allocates variable slots. When the mode is declared
 * streamable, it also checks streamability and may prepare an inversion. The work runs under a
 * lock and only once: on success the flag is cleared, and on failure the body is replaced by an
 * error expression and the flag is also cleared before the exception is rethrown, so later calls
 * do no work.
 */
using System;
using System.Collections.Generic;
using Saxon.Eej.ee.stream;
using Saxon.Ejava.lang;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.style;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.ee.trans
{
    /// <summary>
    /// This class provides the capability to initialize a TemplateRule (that is, to construct the
    /// body of the template rule) if it was not fully prepared at compile time. In particular this
    /// applies to xsl:apply-templates instructions that match schema elements: at compile time the
    /// system cannot know what global element declarations will be available for use at run-time.
    /// </summary>
    public class TemplateRuleInitializer
    {
        private readonly Compilation compilation;
        private readonly XSLTemplate xslTemplate;
        private readonly ComponentDeclaration decl;
        private readonly StructuredQName modeName;
        /// <summary>
        /// Cleared after the first init call, whether it succeeds or fails, so the body is never
        /// built twice.
        /// </summary>
        private bool firstTime = true;

        internal TemplateRuleInitializer(Compilation comp, ComponentDeclaration decl, StructuredQName modeName)
        {
            this.compilation = comp;
            this.decl = decl;
            this.modeName = modeName;
            // The declaration's source element must be an XSLTemplate; any other element makes
            // this cast throw.
            this.xslTemplate = (XSLTemplate) decl.getSourceElement();
        }

        public void init()
        {
            // The lock makes concurrent callers wait, so only one thread builds the body and the
            // others find firstTime already false.
            lock(this){
                if (firstTime)
                {
                    // The template keeps one rule per mode; the mode name chosen at construction
                    // selects the rule whose body is built here.
                    TemplateRule rule = MapUtils.Get(xslTemplate.getTemplateRulesByMode(), modeName);
                    try
                    {
                        // jitCompile runs first, before the rule's body is type-checked and
                        // optimized below.
                        xslTemplate.jitCompile(compilation, decl);

                        // Finish the construction of the template rule by calling setBody()

                        ExpressionVisitor visitor = new ExpressionVisitor(compilation.getConfiguration());
                        visitor.setStaticContext(xslTemplate.getStaticContext());
                        ContextItemStaticInfo cisInfo =
                                new ContextItemStaticInfo(xslTemplate.getContextItemTypeForTemplateRule(), false);

                        Mode mode = compilation.getPrincipalStylesheetModule().getRuleManager().obtainMode(modeName, false);
                        // Streaming-oriented optimization is switched on only when the rule's mode
                        // is declared streamable.
                        visitor.setOptimizeForStreaming(mode.isDeclaredStreamable());
                        // The body is type-checked against the template's context item type and
                        // then optimized; the optimized expression becomes the rule's body.
                        Expression exp = rule.getBody().typeCheck(visitor, cisInfo);
                        rule.setBody(ExpressionTool.optimizeComponentBody(exp, compilation, visitor, cisInfo, false));
                        Actor.allocateBindingSlotsRecursive(xslTemplate.getPackageData(), mode, rule.getBody(), mode.getDeclaringComponent().getComponentBindings());
                        if (compilation.getCompilerInfo().getCodeInjector() != null)
                        {
                            compilation.getCompilerInfo().getCodeInjector().process(rule);
                        }
                        // Slot numbering begins at the stack frame's current variable count, so
                        // new local variables come after those already allocated.
                        ExpressionTool.allocateSlots(rule.getBody(), rule.getStackFrameMap().getNumberOfVariables(), rule.getStackFrameMap());

                        if (mode.isDeclaredStreamable())
                        {
                            IList<String> reasons = new List<String>();
                            // A declared-streamable mode with a non-streamable rule fails with
                            // XTSE3430; the message lists each reason on its own line.
                            if (!((TemplateRuleEE) rule).isActuallyStreamable(reasons))
                            {
                                StringBuilder sb = new StringBuilder("Template rule is not streamable");
                                foreach (String s in reasons)
                                {
                                    sb.append("\n  * ").append(s);
                                }
                                throw new XPathException(sb.ToString(), "XTSE3430", rule);
                            }

                            // An inversion is prepared only for streamable rules whose body is
                            // consuming.
                            if (Streamability.getSweep(rule.getBody()) == Sweep.CONSUMING)
                            {
                                ((TemplateRuleEE) rule).makeInversion();
                            }
                        }
                    }
                    catch (XPathException err)
                    {
                        // The failed body is replaced by an ErrorExpression wrapping the same
                        // error, so any later use of the rule raises it instead of running a
                        // half-built body.
                        rule.setBody(new ErrorExpression(new XmlProcessingException(err)));
                        firstTime = false;
                        throw;
                    }
                    firstTime = false;
                }
            }
        }

    }
}
