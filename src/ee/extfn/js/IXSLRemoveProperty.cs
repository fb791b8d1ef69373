/*
 * Compiles the ixsl:remove-property instruction into a two-argument call of the remove-property
 * function in IXSLFunctionSet. prepareAttributes reads name as an attribute value template and
 * object as an expression, and defaults object to a call of ixsl:window() when it is absent.
 * validate type-checks both, and compile passes them on as the function's arguments. That function
 * is a Stub, so evaluating the compiled call outside SaxonJS raises an error.
 */
using Saxon.Hej.om;
using Saxon.Hej.tree.iter;
using Saxon.Hej.style;
using Saxon.Hej.expr;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.extfn.js;

/**
 * Implement the ixsl:remove-property instruction.
 */
public class IXSLRemoveProperty : StyleElement {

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
            string s = at.getValue();
            switch (f) {
                case "name": {
                    // Surrounding whitespace is trimmed before the template is parsed, so name="
                    // {$p} " gives the same template as name="{$p}".
                    string name0 = Whitespace.trim(s);
                    name = makeAttributeValueTemplate(name0, at);
                    break;
                }
                case "object": {
                    string object0 = s;
                    @object = makeExpression(object0, at);
                    break;
                }
                default:
                    checkUnknownAttribute(attName);
                    break;
            }
        }
        // Here the default target is the window object, not the context item; a failure to build
        // that call is reported as a compile error instead of escaping.
        if (@object == null) {
            try {
                @object = IXSLFunctionSet.getInstance().makeFunction("window", 0).makeFunctionCall();
            } catch (XPathException e) {
                compileError(e);
            }
        }
        if (name == null) {
            reportAbsence("name");
        }
    }

    public override void validate(ComponentDeclaration decl) {
        name = typeCheck("name", name);
        @object = typeCheck("object", @object);
    }

    public override Expression compile(Compilation exec, ComponentDeclaration decl) {
        // The cast relies on remove-property being registered with the Stub class at arity 2.
        IXSLFunctionSet.Stub target = (IXSLFunctionSet.Stub)IXSLFunctionSet.getInstance().makeFunction("remove-property",2);
        Expression setProperty = target.makeFunctionCall(name, @object);
        setProperty.setRetainedStaticContext(makeRetainedStaticContext());
        return setProperty;
    }
}
