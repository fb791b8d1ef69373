// Plain stand-in for the core engine's xsl:template element class: only the members that src/ uses.
using System;
using System.Collections.Generic;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.type;

namespace Saxon.Hej.style
{
    /// <summary>The xsl:template element of a stylesheet.</summary>
    public class XSLTemplate : StyleElement
    {
        private readonly Dictionary<StructuredQName, TemplateRule> templateRulesByMode = new Dictionary<StructuredQName, TemplateRule>();
        private Pattern match;

        /// <summary>The match pattern, or null for a named template without one.</summary>
        public Pattern getMatch()
        {
            return match;
        }

        /// <summary>The compiled template rule for each mode the template applies to.</summary>
        public IDictionary<StructuredQName, TemplateRule> getTemplateRulesByMode()
        {
            return templateRulesByMode;
        }

        /// <summary>The type of the context item that the template rule can be invoked with.</summary>
        public ItemType getContextItemTypeForTemplateRule()
        {
            return match == null ? (ItemType)AnyItemType.getInstance() : match.getItemType();
        }

        /// <summary>Compile the template body on first use (just-in-time compilation).</summary>
        public void jitCompile(Compilation compilation, ComponentDeclaration decl)
        {
            throw new NotSupportedException("template compilation: needs the full engine, which this stand-in does not contain");
        }
    }
}
