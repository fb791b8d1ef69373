using Saxon.Hej.om;
using Saxon.Hej.tree.iter;
using Saxon.Hej.style;
using Saxon.Hej.expr;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.extfn.js;

/**
 * Implement the ixsl:remove-attribute instruction.
 */
public class IXSLRemoveAttribute : StyleElement {

    private Expression name;
    private Expression @object;


    /**
     * Indicates that this is an instruction, not a declaration
     *
     * @return true if this object represents an instruction in the stylesheet
     */

    public override bool isInstruction()
    {
        return true;
    }

    /**
     * Determine whether this type of element is allowed to contain a sequence constructor
     *
     * @return false for this class
     */

    protected internal override bool mayContainSequenceConstructor() {
        return false;
    }

    protected internal override void prepareAttributes() {

        var atts = attributes();
        foreach (AttributeInfo at in atts) {
            NodeName attName = at.getNodeName();
            string f = attName.getDisplayName();
            if (f.Equals("name")) {
                string name0 = Whitespace.trim(at.getValue());
                // The name is trimmed and then parsed as an attribute value template, so it may
                // contain {expression} parts.
                name = makeAttributeValueTemplate(name0, at);
            } else if (f.Equals("object")) {
                string object0 = at.getValue();
                @object = makeExpression(object0, at);
            } else {
                checkUnknownAttribute(attName);
            }
        }
        // Without an object attribute the target is the context item ".". This differs from
        // remove-property, which defaults to the window.
        if (@object == null) {
            @object = makeExpression(".", null);
        }
        // name is required, and its absence is reported as a static error.
        if (name == null) {
            reportAbsence("name");
        }
    }

    /// <summary>
    /// Each expression is type-checked after all attributes have been read.
    /// </summary>
    public override void validate(ComponentDeclaration decl) {
        name = typeCheck("name", name);
        @object = typeCheck("object", @object);
    }

    public override Expression compile(Compilation exec, ComponentDeclaration decl) {
        // The cast requires "remove-attribute" with arity 2 to be registered with the Stub class.
        IXSLFunctionSet.Stub target = (IXSLFunctionSet.Stub)IXSLFunctionSet.getInstance().makeFunction("remove-attribute",2);
        Expression setAttribute = target.makeFunctionCall(name, @object);
        // The call carries this element's static context.
        setAttribute.setRetainedStaticContext(makeRetainedStaticContext());
        return setAttribute;
    }
}
