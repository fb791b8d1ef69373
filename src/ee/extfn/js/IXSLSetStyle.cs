/*
 * Compiles the ixsl:set-style instruction into a three-argument call of the set-style function in
 * IXSLFunctionSet. It passes the name attribute value template, the select expression giving the
 * style value, and the object expression naming the target. object defaults to the context item,
 * and name and select must both be present. Because set-style is a Stub, the compiled call raises
 * an error unless it runs in SaxonJS.
 */
using Saxon.Hej.om;
using Saxon.Hej.tree.iter;
using Saxon.Hej.style;
using Saxon.Hej.expr;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.extfn.js;

/**
 * Implement the ixsl:set-style instruction.
 */
public class IXSLSetStyle : StyleElement {

    private Expression name;
    private Expression select;
    private Expression @object;


    /**
     * Indicates that this is an instruction, not a declaration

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
            string valu = at.getValue();
            switch (f) {
                case "name": {
                    // Only the name is trimmed; select and object are passed to the expression
                    // parser as written.
                    string name0 = Whitespace.trim(valu);
                    name = makeAttributeValueTemplate(name0, at);
                    break;
                }
                case "select":
                    select = makeExpression(valu, at);
                    break;
                case "object":
                    @object = makeExpression(valu, at);
                    break;
                default:
                    checkUnknownAttribute(attName);
                    break;
            }
        }
        if (@object == null) {
            // An omitted object means the context item, parsed from ".", not the window object
            // used by set-property.
            @object = makeExpression(".", null);
        }
        if (name == null) {
            reportAbsence("name");
        }
        // A missing select is reported even when name is also missing, so each absence is reported
        // on its own.
        if (select == null) {
            reportAbsence("select");
        }
    }

    public override void validate(ComponentDeclaration decl) {
        name = typeCheck("name", name);
        select = typeCheck("select", select);
        @object = typeCheck("object", @object);
    }

    public override Expression compile(Compilation exec, ComponentDeclaration decl) {
        IXSLFunctionSet.Stub target = (IXSLFunctionSet.Stub)IXSLFunctionSet.getInstance().makeFunction("set-style",3);
        // In the set-style registration the value argument is an optional string, so select may be
        // empty but must not yield more than one item.
        Expression setStyle = target.makeFunctionCall(name, select, @object);
        setStyle.setRetainedStaticContext(makeRetainedStaticContext());
        return setStyle;
    }
}
