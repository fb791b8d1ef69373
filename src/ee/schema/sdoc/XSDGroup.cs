/*
 * Handles xs:group in both of its roles: a top-level named model group definition, or a local
 * reference to such a group with occurrence bounds. prepareAttributes picks the role with
 * isTopLevel and creates either a ModelGroupDefinition or a ModelGroupParticle, so exactly one of
 * the two fields is set. validate checks the children: an optional leading annotation and at most
 * one compositor. postValidate acts only for definitions: it gathers the compositor children's
 * particles into the definition and, inside xs:redefine, links the new definition to the group it
 * replaces. patchUpSelfReferences supports that last step by walking nested group references, so
 * that a self-reference in a redefinition ends up pointing at a renamed copy of the original
 * group.
 */
using System.Collections.Generic;
using Saxon.Eej.config;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.tree.linked;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.schema.sdoc
{
    /**
     * Handler for xs:group elements in schema document
     */

    public class XSDGroup : SchemaElement
    {
        /// <summary>
        /// Set only for a top-level xs:group; null for a group reference.
        /// </summary>
        private ModelGroupDefinition groupDeclaration;
        /// <summary>
        /// Set only for a non-top-level xs:group, that is, a reference.
        /// </summary>
        private ModelGroupParticle modelGroupParticle;
        /// <summary>
        /// Set together with foundMaxOccurs so that validate can reject these attributes when the
        /// group has an xs:all child.
        /// </summary>
        private bool foundMinOccurs;
        private bool foundMaxOccurs;
        /// <summary>
        /// True when the parent element is xs:redefine; this drives the redefinition work at the
        /// end of postValidate.
        /// </summary>
        private bool isRedefinition;

        /**
         * Create an XSDGroup and initialise variables
         */

        public XSDGroup()
        {

        }

        protected internal override void prepareAttributes()
        {
            PreparedSchema schema = getSchema();
            isRedefinition = getParent() is XSDRedefine;
            AttributeMap atts = attributes();
            if (isTopLevel())
            {
                groupDeclaration = new ModelGroupDefinition((EnterpriseConfiguration)getConfiguration(), this);
                // The parent's system id is recorded so that, during a redefinition, the document
                // that defined the group can be compared with the one named by xs:redefine.
                groupDeclaration.setSchemaDocumentURI(((NodeImpl)getParent()).getSystemId());
                string[] permitted = { "id", "name" };
                allowAttributes(atts, permitted);
                requireAttribute(atts, "name");
            }
            else
            {
                modelGroupParticle = new ModelGroupParticle((EnterpriseConfiguration)getConfiguration(), this);
                // The reference particle is registered as a schema component at once; its target
                // name is filled in further down.
                schema.addComponent(modelGroupParticle);
                string[] permitted = { "id", "maxOccurs", "minOccurs", "ref" };
                allowAttributes(atts, permitted);
                requireAttribute(atts, "ref");
            }

            string name = atts.getValue("", "name");
            if (groupDeclaration != null)
            {
                if (name != null)
                {
                    StructuredQName qName;
                    try
                    {
                        qName = getComponentName(name, 1);
                    }
                    catch (SchemaException err)
                    {
                        // An unparsable name is reported and the fixed invalid-name placeholder is
                        // used, so the definition always ends up with a name.
                        error(err.Message);
                        qName = StandardNames.SQ_XS_INVALID_NAME;
                    }
                    groupDeclaration.setModelGroupName(qName);
                }
                else if (name == null)
                {
                    // The missing name was already reported by requireAttribute; the placeholder
                    // keeps the definition named.
                    groupDeclaration.setModelGroupName(StandardNames.SQ_XS_INVALID_NAME);
                }
            }

            string maxOccurs = atts.getValue("", "maxOccurs");

            // Only a reference carries occurrence bounds.
            if (maxOccurs != null && modelGroupParticle != null)
            {
                foundMaxOccurs = true;
                if (groupDeclaration != null)
                {
                    mutuallyExclusiveAttributes("name", "maxOccurs");
                }
                else
                {
                    int maxOccurs2 = processMaxOccurs(maxOccurs);
                    modelGroupParticle.setMaxOccurs(maxOccurs2);
                }
            }

            string minOccurs = atts.getValue("", "minOccurs");

            if (minOccurs != null && modelGroupParticle != null)
            {
                foundMinOccurs = true;
                if (groupDeclaration != null)
                {
                    mutuallyExclusiveAttributes("name", "minOccurs");
                }
                else
                {
                    int minOccurs2 = processMinOccurs(minOccurs);
                    modelGroupParticle.setMinOccurs(minOccurs2);
                }
            }

            if (modelGroupParticle != null)
            {
                int max = modelGroupParticle.getMaxOccurs();
                // A maximum of -1 skips the comparison. The check runs even when neither attribute
                // was given. For example, if minOccurs processes to 3 and maxOccurs to 2, the
                // error is reported.
                if (max != -1 && modelGroupParticle.getMinOccurs() > max)
                {
                    error("maxOccurs must not be less than minOccurs");
                }
            }

            string refAtt = atts.getValue("", "ref");
            if (refAtt != null && modelGroupParticle != null)
            {
                if (groupDeclaration != null)
                {
                    mutuallyExclusiveAttributes("name", "ref");
                }
                else
                {
                    StructuredQName refName;
                    try
                    {
                        // A bad ref value is reported and the method returns before processId,
                        // leaving the particle without a target name.
                        refName = getComponentName(refAtt, 0);
                    }
                    catch (SchemaException e)
                    {
                        error(e.Message);
                        return;
                    }

                    // Only the name is stored here; the group it denotes is fetched later through
                    // getGroup, as patchUpSelfReferences does.
                    modelGroupParticle.setTargetComponentName(refName);
                }
            }
            processId();
        }

        /**
         * Get the group declaration
         *
         * @return the group declaration, if this xs:group element represents a group definition, or null otherwise
         */

        public ModelGroupDefinition getGroupDeclaration()
        {
            return groupDeclaration;
        }

        /**
         * Get the group reference
         *
         * @return the group reference, if this xs:group element represents a group reference, or null otherwise
         */

        public ModelGroupParticle getGroupReference()
        {
            return modelGroupParticle;
        }

        public override void validate(SchemaCompiler compiler)
        {
            // Allows an optional annotation first, then at most one of all, choice or sequence.
            // Each violation is reported separately and the scan continues.
            bool seenAnnotation = false;
            NodeInfo seenChild = null;
            foreach (NodeInfo child in children())
            {
                switch (child.getFingerprint())
                {
                    case StandardNames.XS_ANNOTATION:
                        if (seenAnnotation)
                        {
                            duplicateElement("annotation");
                        }
                        if (seenChild != null)
                        {
                            mustBeFirstElement("annotation");
                        }
                        seenAnnotation = true;
                        break;

                    case StandardNames.XS_ALL:
                    case StandardNames.XS_CHOICE:
                    case StandardNames.XS_SEQUENCE:
                        // An xs:all child cannot be combined with minOccurs or maxOccurs on the
                        // group.
                        if (child.getFingerprint() == StandardNames.XS_ALL)
                        {
                            if (foundMinOccurs)
                            {
                                mutuallyExclusiveElementAndAttribute("all", "minOccurs");
                            }
                            if (foundMaxOccurs)
                            {
                                mutuallyExclusiveElementAndAttribute("all", "maxOccurs");
                            }
                        }
                        if (seenChild != null)
                        {
                            // A second compositor is reported against the first one seen.
                            mutuallyExclusive(child.getDisplayName(), seenChild.getDisplayName());
                        }
                        if (modelGroupParticle != null)
                        {
                            // A group reference must not have compositor content of its own.
                            mutuallyExclusiveElementAndAttribute(child.getDisplayName(), "ref");
                        }
                        seenChild = child;
                        break;

                    default:
                        illegalElement(child);
                        break;
                }
            }
        }

        public override void postValidate(SchemaCompiler compiler)
        {
            // A reference has no particles to gather and takes no part in redefinition.
            if (groupDeclaration == null)
            {
                return;
            }
            foreach (NodeInfo child in children())
            {
                switch (child.getFingerprint())
                {

                    case StandardNames.XS_ALL:
                    case StandardNames.XS_CHOICE:
                    case StandardNames.XS_SEQUENCE:
                        // Only compositor children reach this case, and each supplies its built
                        // particle; particles are added in document order.
                        ModelGroupParticle particle = ((XSDCompositor)child).getModelGroupParticle();
                        groupDeclaration.addParticle(particle);
                        break;

                    default:
                        break;
                }
            }

            if (isRedefinition)
            {
                PreparedSchema external = ((XSDRedefine)((NodeImpl)getParent())).getExternalSchema();
                PreparedSchema redefinedSchema = ((XSDRedefine)((NodeImpl)getParent())).getRedefinedSchema();
                // If either schema is unavailable, the redefinition work is skipped without any
                // message.
                if (external == null || redefinedSchema == null)
                {
                    return;
                }
                // The group being redefined is looked up by this definition's name in the schema
                // referenced by xs:redefine.
                ModelGroupDefinition originalGroup = external.getGroup(groupDeclaration.getModelGroupName());
                if (originalGroup == null)
                {
                    error("Group " + Err.wrap(groupDeclaration.getName()) + " is not defined in the schema being redefined");
                    return;
                }
                // A group found in a different document only causes a warning; compilation
                // continues with that group.
                if (!((XSDRedefine)((NodeImpl)getParent())).getExternalSchemaDocumentURI().Equals(originalGroup.getSchemaDocumentURI()))
                {
                    compiler.warning("The redefined model group was found, but not in the schema document referenced by the schemaLocation attribute of the containing <xs:redefine> element. This is not allowed by the XSD specification. However, Saxon does not currently enforce this rule.", this);
                }
                // The new definition sits one level above the group it redefines: an original at
                // level n gives n + 1.
                groupDeclaration.setRedefinitionLevel(originalGroup.getRedefinitionLevel() + 1);

                // When a self-reference was patched, the original is reachable under its new name
                // through that reference. In that case the direct redefinition link is not set.
                if (!patchUpSelfReferences(groupDeclaration.getParticles(), groupDeclaration.getModelGroupName(), originalGroup, false))
                {
                    groupDeclaration.setRedefinedModelGroupDefinition(originalGroup);
                }

                // The redefining definition is added to the redefined schema.
                redefinedSchema.addGroup(groupDeclaration);
            }
        }

        /**
         * patchUpSelfReferences handles the case where a redefinition of a group or attribute group includes a reference to the group or
         * to the attribute group being redefined. The reference will originally have been resolved to point to the new (redefining) definition.
         * However, according to the specification this is the wrong thing to do: it actually refers to the original (redefined) definition.
         * Therefore, if we find a group that has a member particle referring to the group being redefined, we replace this particle with a
         * particle that refers to the previous definition of the group, copied under a unique name. We copy the previous definition under a
         * unique name; we create a reference to this copied definition, and we substitute this reference for the self-reference in the
         * redefined model group.
         *
         * @param particles           The particles contained within the model group or attribute group that is being redefined
         * @param qName               The name of the model group or attribute group that is being redefined
         * @param originalGroup       the model group or attribute group that is being redefined
         * @param found               indicates whether a self-reference has been found already
         *
         * @return true if a self-reference is found
         *
         */
        private bool patchUpSelfReferences(IList<Particle> particles, StructuredQName qName, ModelGroupDefinition originalGroup, bool found)
        {
            // The redefined schema is where the renamed copy of the original group is added.
            PreparedSchema original = ((XSDRedefine)((NodeImpl)getParent())).getRedefinedSchema();
            // The flag is threaded through the recursion, so a second self-reference at any
            // nesting depth is reported.
            bool f = found;
            foreach (Particle p in particles)
            {
                // A particle counts as a self-reference when its target name equals the name of
                // the group being redefined.
                if (p is ModelGroupParticle && qName.Equals(p.getTargetComponentName()))
                {
                    if (f)
                    {
                        error("Redefined group " + Err.wrap(groupDeclaration.getName()) + " contains more than one reference to itself");
                    }
                    f = true;
                    ModelGroupParticle mgp = (ModelGroupParticle)p;
                    // The single self-reference must occur exactly once, with both minOccurs and
                    // maxOccurs equal to 1.
                    if (mgp.getMinOccurs() != 1)
                    {
                        error("Redefined group " + Err.wrap(groupDeclaration.getName()) + " must have minOccurs=1");
                    }
                    if (mgp.getMaxOccurs() != 1)
                    {
                        error("Redefined group " + Err.wrap(groupDeclaration.getName()) + " must have maxOccurs=1");
                    }

                    string ns = getXSDSchema().getTargetNamespace();
                    // The new name is the local part, "_", and the particle's hash code, in the
                    // schema's target namespace. For example, local name "items" with hash code 42
                    // gives "items_42".
                    string newName = mgp.getTargetComponentName().getLocalPart() + "_" + mgp.GetHashCode();
                    StructuredQName refName = new StructuredQName("", ns, newName);
                    // Both the self-reference and the original group take the new name, and the
                    // original group is added to the redefined schema. The reference therefore
                    // resolves to the old content, not to the redefining definition.
                    mgp.setTargetComponentName(refName);
                    originalGroup.setModelGroupName(refName);
                    original.addGroup(originalGroup);
                }
                else if (p is ModelGroupParticle)
                {
                    ModelGroup mg;
                    try
                    {
                        // A nested reference whose group cannot be resolved yet is skipped without
                        // an error.
                        mg = ((ModelGroupParticle)p).getGroup();
                    }
                    catch (MissingComponentException)
                    {
                        continue;
                    }
                    // Nested group references are searched as well, carrying the found flag
                    // through the recursion.
                    f = patchUpSelfReferences(mg.getParticles(), qName, originalGroup, f);
                }
            }
            return f;
        }

    }
}
