/*
 * Compiles the ixsl:set-property instruction into a three-argument call of the set-property
 * function in IXSLFunctionSet. The arguments are the trimmed name attribute value template, the
 * select expression giving the new value, and the object expression naming the target. When object
 * is absent it defaults to a call of ixsl:window(), and name and select are required. The target
 * function is a Stub, so evaluation outside SaxonJS raises an error.
 */
using Saxon.Hej.om;
using Saxon.Hej.tree.iter;
using Saxon.Hej.style;
using Saxon.Hej.expr;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.extfn.js;

/**
 * Implement the ixsl:set-property instruction.
 */
public class IXSLSetProperty : StyleElement {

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
            string s = at.getValue();
            switch (f) {
                case "name": {
                    // Whitespace is trimmed before the name is parsed as an attribute value
                    // template.
                    string name0 = Whitespace.trim(s);
                    name = makeAttributeValueTemplate(name0, at);
                    break;
                }
                case "select": {
                    string select0 = s;
                    select = makeExpression(select0, at);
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
        if (@object == null) {
            try {
                // The default target is the window object rather than the context item; any
                // XPathException from building that call is turned into a compile error.
                @object = IXSLFunctionSet.getInstance().makeFunction("window", 0).makeFunctionCall();
            } catch (XPathException e) {
                compileError(e);
            }
        }
        // name and select are checked independently, so an element lacking both reports two
        // absences.
        if (name == null) {
            reportAbsence("name");
        }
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
        IXSLFunctionSet.Stub target = (IXSLFunctionSet.Stub)IXSLFunctionSet.getInstance().makeFunction("set-property",3);
        // The argument order follows the registration of set-property: name as exactly one string,
        // value as an optional item (so select may yield an empty sequence), and target as exactly
        // one item.
        Expression setProperty = target.makeFunctionCall(name, select, @object);
        setProperty.setRetainedStaticContext(makeRetainedStaticContext());
        return setProperty;
    }
}
