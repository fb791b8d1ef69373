/*
 * Builds the schema component for an xs:attributeGroup element, which is either a top-level named
 * definition or a reference written with ref. prepareAttributes runs first and creates either an
 * AttributeGroupDecl or an AttributeGroupReference. validate then checks the children.
 * postValidate fills a definition with its children's attribute uses, wildcard and nested
 * references. When the parent is an XSDRedefine, postValidate also links the new definition to the
 * group it replaces, using patchUpSelfReferences to move any self-reference onto the old group
 * under a fresh name.
 */
using Saxon.Eej.config;
using Saxon.Eej.ee.schema.sdoc;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.tree.linked;
using Saxon.Hej.type;
using System;
using System.Collections.Generic;

namespace Saxon.Eej.ee.schema.sdoc
{
    public class XSDAttributeGroup : SchemaElement
    {
        /// <summary>
        /// Set in prepareAttributes when the parent element is an XSDRedefine; postValidate then
        /// runs its redefinition steps and registers the declaration in the redefining schema.
        /// </summary>
        private bool isRedefinition;
        /// <summary>
        /// Non-null only for a top-level element whose name resolved; postValidate adds children to
        /// it only when it is non-null.
        /// </summary>
        private AttributeGroupDecl attributeGroupDecl;

        /// <summary>
        /// Set only for a non-top-level element whose ref resolved; an enclosing complex type or
        /// attribute group reads it through getAttributeGroupReference.
        /// </summary>
        private AttributeGroupReference attributeGroupReference;

        /// <summary>
        /// True once a reference has been created; validate then allows only an annotation child,
        /// and a redefinition rejects it.
        /// </summary>
        private bool isRef = false;

        public XSDAttributeGroup()
        {
        }

        /// <summary>
        /// Must run before validate and postValidate, since both read the fields set here. A
        /// missing name or ref, or one that fails to resolve, makes it return early without calling
        /// processId and leaves both component fields null.
        /// </summary>
        protected internal override void prepareAttributes()
        {
            isRedefinition = getParent() is XSDRedefine;
            AttributeMap atts = attributes();
            if (isTopLevel())
            {
                String[] permitted = { "id", "name" };
                allowAttributes(atts, permitted);
                requireAttribute(atts, "name");
                String name = atts.getValue("", "name");
                if (name == null)
                {
                    return;
                }
                StructuredQName qName;
                try
                {
                    qName = getComponentName(name, 1);
                }
                catch (SchemaException e)
                {
                    error(e.Message);
                    return;
                }

                // The schema document URI comes from the parent node, so
                // checkImmediateRedefinition can later compare it with the document named by an
                // enclosing xs:redefine.
                attributeGroupDecl = new AttributeGroupDecl((EnterpriseConfiguration)getConfiguration());
                attributeGroupDecl.setLocator(this);
                attributeGroupDecl.setAttributeGroupName(qName);
                attributeGroupDecl.setSchemaDocumentURI(((NodeImpl)getParent()).getSystemId());
            }
            else
            {
                String[] permitted = { "id", "ref" };
                allowAttributes(atts, permitted);
                requireAttribute(atts, "ref");
                String refname = atts.getValue("", "ref");
                if (refname == null)
                {
                    return;
                }
                StructuredQName qName;
                try
                {
                    qName = getComponentName(refname, 0);
                }
                catch (SchemaException e)
                {
                    error(e.Message);
                    return;
                }
                // Set only after the ref resolves, so a bad ref leaves isRef false and validate
                // then applies the content-model tables instead of the annotation-only check.
                isRef = true;

                attributeGroupReference = new AttributeGroupReference((EnterpriseConfiguration)getConfiguration(), qName);
                attributeGroupReference.setLocator(this);
            }
            processId();
        }

        public bool isReference()
        {
            return isRef;
        }

        public AttributeGroupDecl getAttributeGroupDecl()
        {
            return attributeGroupDecl;
        }

        public AttributeGroupReference getAttributeGroupReference()
        {
            return attributeGroupReference;
        }

        /// <summary>
        /// A reference may contain nothing but an annotation, while a definition is checked against
        /// the state tables at the end of the class.
        /// </summary>
        public override void validate(SchemaCompiler compiler)
        {
            if (isRef)
            {
                checkOnlyChildIsAnnotation();
            }
            else
            {
                checkContentModel(stateTerms, stateTargets, false);
            }
        }

        /// <summary>
        /// Every state counts as final, so the children may stop in any state the tables reach,
        /// including the start state with no children.
        /// </summary>
        protected override internal bool isFinalState(int state)
        {
            return true;
        }

        /// <summary>
        /// Walks the children in document order and takes the components they expose through their
        /// getters; nothing is added when there is no declaration, as with a reference or a name
        /// that failed.
        /// </summary>
        public override void postValidate(SchemaCompiler compiler)
        {
            foreach (NodeInfo child in children())
            {
                String local = child.getLocalPart();
                if ("anyAttribute".Equals(local))
                {
                    AttributeWildcard wildcard = ((XSDAnyAttribute)child).getWildcard();
                    if (attributeGroupDecl != null)
                    {
                        attributeGroupDecl.setAnyAttribute(wildcard);
                    }
                }
                else if ("attribute".Equals(local))
                {
                    // The use records its containing group even when it is prohibited, but a
                    // prohibited use only produces a warning and is not added to the group.
                    AttributeUse use = ((XSDAttribute)child).getAttributeUse();
                    if (attributeGroupDecl != null && use != null)
                    {
                        use.setContainingAttributeGroupDecl(attributeGroupDecl);
                        if (use.isProhibited())
                        {
                            compiler.warning("Specifying use='prohibited' within an attribute group has no effect", this);
                        }
                        else
                        {
                            attributeGroupDecl.addAttributeUse(use);
                        }
                    }
                }
                else if ("attributeGroup".Equals(local))
                {
                    // A nested xs:attributeGroup child is a reference, so its
                    // AttributeGroupReference is added to this declaration.
                    AttributeGroupReference group = ((XSDAttributeGroup)child).getAttributeGroupReference();
                    if (attributeGroupDecl != null)
                    {
                        attributeGroupDecl.addAttributeGroupReference(group);
                    }
                }
                else if ("annotation".Equals(local))
                {
                    // no action
                }
            }

            // This comes after the child loop, so the declaration's local group references are
            // already in place when patchUpSelfReferences scans them.
            if (isRedefinition)
            {
                SingleNamespaceSchema externalSchema = ((XSDRedefine)getParent()).getExternalSchema();
                SingleNamespaceSchema thisSchema = ((XSDRedefine)getParent()).getRedefinedSchema();

                if (externalSchema == null || thisSchema == null)
                {
                    return; // error will have been already diagnosed
                }
                // Components in a sealed namespace cannot be changed, so the redefinition stops
                // here with an error.
                if (getSchema().getConfiguration().isSealedNamespace(thisSchema.getTargetNamespace()))
                {
                    error("It is not possible to redefine schema components in namespace " + thisSchema.getTargetNamespace() +
                            " because components in this namespace have already been used " +
                            " for validating instance documents, or for compiling queries or stylesheets");
                    return;
                }
                if (isRef)
                {
                    error("An attribute group redefinition must not be a reference");
                    return;
                }
                if (attributeGroupDecl == null)
                {
                    return; // error will have been already diagnosed
                }
                // If the group refers to itself, the old group is found through that
                // self-reference and renamed; otherwise the old group is looked up directly by
                // name in the external schema.
                AttributeGroupDecl oldDecl = patchUpSelfReferences(attributeGroupDecl.getLocalAttributeGroupReferences(),
                                                                   attributeGroupDecl.getAttributeGroupName(),
                                                                   null, compiler);
                if (oldDecl != null)
                {
                    // The new level is one more than the old group's, e.g. an old group at level 0
                    // gives the redefinition level 1.
                    attributeGroupDecl.setRedefinitionLevel(oldDecl.getRedefinitionLevel() + 1);
                    checkImmediateRedefinition(oldDecl, compiler);
                }
                else
                {
                    AttributeGroupDecl redefAttributeGroup = externalSchema.getAttributeGroup(attributeGroupDecl.getAttributeGroupName());
                    if (redefAttributeGroup == null)
                    {
                        error("Attribute group " + Err.wrap(attributeGroupDecl.getDisplayName()) + " is not defined in the schema being redefined");
                        return;
                    }
                    attributeGroupDecl.setRedefinedAttributeGroupDecl(redefAttributeGroup);
                    attributeGroupDecl.setRedefinitionLevel(redefAttributeGroup.getRedefinitionLevel() + 1);
                }
                // The new declaration goes into the redefining schema under the original name; an
                // old group reached through a self-reference was already added there under its new
                // name.
                thisSchema.addAttributeGroup(attributeGroupDecl);

            }
        }

        /// <summary>
        /// Recursive. For each reference whose target is the group's own name, it fetches the old
        /// group from the external schema and gives both the reference and the old group one fresh
        /// name. It then adds the old group to the redefining schema and scans that group's own
        /// references. The result is the last old group found, the found argument when there is no
        /// self-reference, or null when the lookup fails.
        /// </summary>
        private AttributeGroupDecl patchUpSelfReferences(IList<AttributeGroupReference> references, StructuredQName name, AttributeGroupDecl found, SchemaCompiler compiler)
        {
            PreparedSchema schema = getSchema();
            PreparedSchema thisSchema = ((XSDRedefine)getParent()).getRedefinedSchema();
            PreparedSchema externalSchema = ((XSDRedefine)getParent()).getExternalSchema();
            AttributeGroupDecl recursiveGroup = found;
            foreach (AttributeGroupReference agr in references)
            {

                if (agr.getTargetComponentName().Equals(name))
                {
                    // A second self-reference is reported, but processing continues and that
                    // reference is renamed as well.
                    if (recursiveGroup != null)
                    {
                        error("Redefined attribute group " + Err.wrap(name.getDisplayName()) + " contains more than one reference to itself");
                    }
                    string targetNamespace = getXSDSchema().getTargetNamespace();
                    // The suffix is the hash code of the reference object, e.g. local name G with
                    // hash 12345 gives G_12345, placed in this document's target namespace with an
                    // empty prefix.
                    string newLocalName = agr.getTargetComponentName().getLocalPart() + "_" + agr.GetHashCode();
                    StructuredQName newName = new StructuredQName("", targetNamespace, newLocalName);
                    recursiveGroup = externalSchema.getAttributeGroup(name);
                    if (recursiveGroup == null)
                    {
                        error("Attribute group " + Err.wrap(name.getDisplayName()) + " is not defined in the schema being redefined");
                        return null;
                    }

                    checkImmediateRedefinition(recursiveGroup, compiler);
                    agr.setTargetComponentName(newName);
                    recursiveGroup.setAttributeGroupName(newName);
                    thisSchema.addAttributeGroup(recursiveGroup);
                    // The old group's references are scanned with the old group passed as found,
                    // so any further self-reference there raises the more-than-one error.
                    recursiveGroup =
                            patchUpSelfReferences(recursiveGroup.getLocalAttributeGroupReferences(), name, recursiveGroup, compiler);
                }
            }
            return recursiveGroup;
        }

        /// <summary>
        /// Only warns: an old group found in a document other than the one named by the
        /// xs:redefine's schemaLocation is still accepted.
        /// </summary>
        private void checkImmediateRedefinition(AttributeGroupDecl f, SchemaCompiler compiler)
        {
            if (!((XSDRedefine)getParent()).getExternalSchemaDocumentURI().Equals(f.getSchemaDocumentURI()))
            {
                compiler.warning("The redefined attribute group was found, but not in the schema document " +
               "referenced by the schemaLocation attribute of the containing <xs:redefine> element. This is not allowed by " +
               "the XSD specification. However, Saxon does not currently enforce this rule.", this);
            }
        }


#pragma warning disable CA1861 // Avoid constant arrays as arguments
        /// <summary>
        /// Content-model tables for validate. stateTerms[i] and stateTargets[i] are parallel
        /// arrays, so the term at a position in state i's list leads to the state at the same
        /// position in its targets list. State 1 has no outgoing terms. States 2 and 3 list the
        /// same three terms as state 0 without its last one.
        /// </summary>
        private static readonly int[] state0terms = { 580, 584, 585, 578 };
        private static readonly int[] state0targets = { 1, 2, 2, 3 };
        private static readonly int[] state1terms = { };
        private static readonly int[] state1targets = { };
        private static readonly int[] state2terms = { 580, 584, 585 };
        private static readonly int[] state2targets = { 1, 2, 2 };
        private static readonly int[] state3terms = { 580, 584, 585 };
        private static readonly int[] state3targets = { 1, 2, 2 };
        private static readonly int[][] stateTerms = { state0terms, state1terms, state2terms, state3terms };
        private static readonly int[][] stateTargets = { state0targets, state1targets, state2targets, state3targets };
#pragma warning restore CA1861 // Avoid constant arrays as arguments
    }
}
