// Plain stand-in for the core engine's TemplateRule class: only the members that src/ uses.
using System;
using System.Collections.Generic;
using Saxon.Hej.@event;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.s9api;
using Saxon.Hej.trans.rules;
using Saxon.Hej.style;

namespace Saxon.Hej.expr.instruct
{
    /// <summary>Stand-in for a template rule: match pattern, body and stack frame map. Copies made
    /// before the body is compiled are kept as slave copies, to be filled in later.</summary>
    public class TemplateRule : RuleTarget, Location
    {
        protected Expression body;
        protected Pattern matchPattern;
        protected List<TemplateRule> slaveCopies = new List<TemplateRule>();
        private SlotManager stackFrameMap;
        private bool declaredStreamable;
        private PackageData packageData;
        private string systemId;
        private int lineNumber = -1;
        private int columnNumber = -1;

        public string getSystemId()
        {
            return systemId;
        }

        public string getPublicId()
        {
            return null;
        }

        public int getLineNumber()
        {
            return lineNumber;
        }

        public int getColumnNumber()
        {
            return columnNumber;
        }

        public Location saveLocation()
        {
            return new Loc(systemId, lineNumber, columnNumber);
        }

        public Expression getBody()
        {
            return body;
        }

        public void setBody(Expression body)
        {
            this.body = body;
        }

        public Pattern getMatchPattern()
        {
            return matchPattern;
        }

        public SlotManager getStackFrameMap()
        {
            return stackFrameMap;
        }

        public virtual bool isDeclaredStreamable()
        {
            return declaredStreamable;
        }

        public virtual void setDeclaredStreamable(bool streamable)
        {
            declaredStreamable = streamable;
        }

        /// <summary>Sets up lazy compilation of the body; the plain template rule compiles nothing lazily.</summary>
        public virtual void prepareInitializer(Compilation compilation, ComponentDeclaration decl, StructuredQName modeName)
        {
        }

        /// <summary>Completes lazy compilation of the body; nothing to do for the plain template rule.</summary>
        public virtual void initialize()
        {
        }

        public virtual TemplateRule copy()
        {
            TemplateRule tr = new TemplateRule();
            if (body == null || matchPattern == null)
            {
                slaveCopies.Add(tr);
            }
            else
            {
                copyTo(tr);
            }
            return tr;
        }

        protected void copyTo(TemplateRule tr)
        {
            tr.body = body;
            tr.matchPattern = matchPattern;
            tr.stackFrameMap = stackFrameMap;
            tr.declaredStreamable = declaredStreamable;
            tr.packageData = packageData;
        }

        /// <summary>Evaluates the body with the match as context: needs the full engine.</summary>
        public void apply(Outputter output, XPathContextMajor context)
        {
            throw new NotSupportedException("TemplateRule.apply: needs the full engine, which this stand-in does not contain");
        }
    }
}
