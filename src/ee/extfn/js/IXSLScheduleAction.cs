/*
 * Compiles the ixsl:schedule-action instruction into a call of the schedule-action function, using
 * either its three- or four-argument form. prepareAttributes records wait, document and
 * http-request and counts them. It rejects an element that has none of them, or that has both
 * document and http-request. validate type-checks the attributes, fills in zero for wait and an
 * empty sequence for document, and checks that the only permitted child is a single
 * xsl:call-template. compile turns that child into the action argument and picks the four-argument
 * form only when http-request was given.
 */
using System;
using Saxon.Hej.om;
using Saxon.Hej.tree.iter;
using Saxon.Hej.style;
using Saxon.Hej.expr;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.extfn.js;

/**
 * Implement the instruction <code>ixsl:schedule-action</code>.
 * <p>The instruction takes the attributes <code>wait</code>, <code>document</code> and
 * <code>http-request</code>; at most one of <code>document</code> and <code>http-request</code>
 * may be present. Its content, if any, must be a single <code>xsl:call-template</code> instruction.</p>
 */

public class IXSLScheduleAction : StyleElement {

    private Expression wait = null;
    private Expression document;
    private Expression httpRequest;

    /**
     * Indicates that this is an instruction, not a declaration

     */

    public override bool isInstruction() {
        return true;
    }

    /**
     * Determine whether this type of element is allowed to contain a sequence constructor
     *
     * @return true for this class
     */
    protected internal override bool mayContainSequenceConstructor() {
        return true;
    }

    protected internal override void prepareAttributes() {

        var boundAttributes = attributes();
        // n counts every recognised attribute and m counts only document and http-request. For
        // example, wait alone gives n = 1, m = 0 and is accepted, while document plus http-request
        // gives m = 2 and is rejected.
        int n = 0;
        int m = 0;
        foreach (AttributeInfo at in boundAttributes)
        {
            NodeName attName = at.getNodeName();
            string f = attName.getDisplayName();
            if (f.Equals("wait"))
            {
                wait = makeExpression(at.getValue(), at);
                n++;
            }
            else if (f.Equals("document"))
            {
                // document is parsed as an attribute value template, whereas wait and http-request
                // are parsed as XPath expressions.
                document = makeAttributeValueTemplate(at.getValue(), at);
                n++;
                m++;
            }
            else if (f.Equals("http-request"))
            {
                httpRequest = makeExpression(at.getValue(), at);
                n++;
                m++;
            }
            else
            {
                checkUnknownAttribute(attName);
            }
        }
        if (n == 0)
        {
            compileError("At least one attribute should be set on ixsl:schedule-action",
                         "XTSE0010");
        }
        if (m == 2)
        {
            compileError("Combination of attributes set on ixsl:schedule-action is not permitted",
                         "XTSE0010");
        }
    }

    public override void validate(ComponentDeclaration decl) {
        wait = typeCheck("wait", wait);
        document = typeCheck("document", document);
        httpRequest = typeCheck("http-request", httpRequest);
        // The defaults are applied after typeCheck, so an omitted wait becomes the literal 0 and
        // an omitted document becomes an empty sequence, which the function reads as no documents
        // to load.
        if (wait == null)
        {
            wait = Literal.makeLiteral(Int64Value.ZERO);
        }
        if (document == null)
        {
            document = Literal.makeEmptySequence();
        }

        // check that the content is a single xsl:call-template instruction
        AxisIterator kids = iterateAxis(AxisInfo.CHILD);
        // Only the first two children are examined. A first child that is not xsl:call-template,
        // or the presence of any second child, raises XTSE0010; having no children is allowed.
        NodeInfo first = (NodeInfo)kids.next();
        if (first != null && !(first is XSLCallTemplate))
        {
            compileError("Only xsl:call-template is allowed within ixsl:schedule-action",
                         "XTSE0010");
        }
        if ((NodeInfo)kids.next() != null) {
            compileError("Only one child permitted within ixsl:schedule-action",
                         "XTSE0010");
        }
    }

    public override Expression compile(Compilation exec, ComponentDeclaration decl) {
        // With no content the action becomes an empty sequence, so the compiled call always
        // receives its third argument.
        Expression content = compileSequenceConstructor(exec, decl, true);
        if (content == null) {
            content = Literal.makeEmptySequence();
        }
        Expression scheduleAction;
        // Without http-request the three-argument form is used; otherwise the request expression
        // becomes the fourth argument, which the function set declares as an optional map.
        if (httpRequest == null) {
            IXSLFunctionSet.Stub target = (IXSLFunctionSet.Stub) (IXSLFunctionSet.getInstance()
                .makeFunction("schedule-action", 3));
            scheduleAction = target.makeFunctionCall(wait, document, content);
        }
        else {
            IXSLFunctionSet.Stub target = (IXSLFunctionSet.Stub) (IXSLFunctionSet.getInstance()
                .makeFunction("schedule-action", 4));
            scheduleAction = target.makeFunctionCall(wait, document, content, httpRequest);
        }
        scheduleAction.setRetainedStaticContext(makeRetainedStaticContext());
        return scheduleAction;
    }
}
