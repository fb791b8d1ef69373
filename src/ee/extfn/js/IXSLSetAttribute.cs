/*
 * Compiles the ixsl:set-attribute instruction into a three-argument call of the set-attribute
 * function in IXSLFunctionSet. The arguments are the name attribute value template, the select
 * expression giving the value, and the object expression giving the target. object defaults to the
 * context item, and name and select are both required. The called function is a Stub, so the
 * compiled instruction raises an error when run outside SaxonJS.
 */
using Saxon.Hej.om;
using Saxon.Hej.tree.iter;
using Saxon.Hej.style;
using Saxon.Hej.expr;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.extfn.js;

/**
 	 * Implement the ixsl:set-attribute instruction.
 	 */
public class IXSLSetAttribute : StyleElement {

    private Expression name;
    private Expression select;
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
                // The name is trimmed before template parsing, so leading or trailing spaces never
                // become part of the attribute name.
                string name0 = Whitespace.trim(at.getValue());
                name = makeAttributeValueTemplate(name0, at);
            } else if (f.Equals("select")) {
                string select0 = at.getValue();
                select = makeExpression(select0, at);
            } else if (f.Equals("object")) {
                string object0 = at.getValue();
                @object = makeExpression(object0, at);
            } else {
                checkUnknownAttribute(attName);
            }
        }
        if (@object == null) {
            // When object is omitted the target is the context item, parsed from ".", so the
            // instruction acts on whatever item is current where it appears.
            @object = makeExpression(".", null);
        }
        if (name == null) {
            reportAbsence("name");
        }
        // The two required attributes are checked separately, so each missing one is reported by
        // its own name.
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
        IXSLFunctionSet.Stub target = (IXSLFunctionSet.Stub)IXSLFunctionSet.getInstance().makeFunction("set-attribute",3);
        // The argument order matches the registration of set-attribute: name, value and target.
        // Both name and value are declared as exactly one string, and the target as exactly one
        // item.
        Expression setAttribute = target.makeFunctionCall(name, select, @object);
        setAttribute.setRetainedStaticContext(makeRetainedStaticContext());
        return setAttribute;
    }
}
