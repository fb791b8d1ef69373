/*
 * Each child start is matched to a counter slot: a named child is looked up by its name
 * fingerprint in the group's counter map, and any other child is tried against the group's
 * wildcards and then the type's open-content wildcard. The chosen slot is counted against its
 * maximum, a child validator and type annotation are picked, and the event goes on through the
 * base class. A child that overflows its slot or fits nowhere is reported and then validated as
 * xs:anyType, so its events still pass downstream. Minimum counts are checked only at endElement.
 */
using System.Collections.Generic;
using System.Text;
using Saxon.Hej.@event;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Hej.z;
using Saxon.Eej.ee.schema;

namespace Saxon.Eej.ee.validate
{
    /// <summary>
    /// Validator for an element whose complex type has an xs:all content model. The children may
    /// come in any order; each particle of the group has a counter, which must stay within the
    /// particle's maxOccurs and reach its minOccurs by the end of the element. Wildcard particles
    /// use the first counter slots, element particles (with the members of their substitution
    /// groups) the following ones, as laid out by AllModelGroup.
    /// </summary>
    public class AllElementValidator : AttributeValidator
    {
        private readonly UserComplexType type;
        private readonly AllModelGroup group;
        private readonly bool emptiable;
        /// <summary>
        /// One counter per particle slot, indexed like the group's minima and maxima arrays; empty
        /// when the group has no minima.
        /// </summary>
        private readonly int[] counts;
        /// <summary>
        /// Set on the first child start, so that endElement can tell an empty element apart from
        /// one with children.
        /// </summary>
        private bool foundChildren;

        public AllElementValidator(UserComplexType type, Receiver next) : base(next)
        {
            this.type = type;
            setAttributeGroup(type.getCombinedAttributeGroup());
            setAnnotation(type);
            Particle particle = type.makeExtendedParticle(null);
            group = (AllModelGroup)((ModelGroupParticle)particle).getGroup();
            // With minOccurs zero on the whole particle, an element with no children is valid even
            // if individual particles have nonzero minima.
            emptiable = particle.getMinOccurs() == 0;
            counts = new int[group.getMinima() == null ? 0 : group.getMinima().Length];
        }

        public override SchemaType getSchemaType()
        {
            return type;
        }

        protected internal override ContentValidator getChildValidator()
        {
            return childValidator;
        }

        public override void startElement(NodeName elemName, SchemaType elemType, AttributeMap attributes,
                                          NamespaceMap namespaces, Location location, int properties)
        {
            checkNoChildrenWhenNil(location);
            foundChildren = true;
            // Cleared first so that the wildcard branch can tell whether processWildcardTerm
            // installed a child validator.
            childValidator = null;
            int fp = elemName.obtainFingerprint(getNamePool());
            IntToIntMap counterMap = group.getCounterMap();
            // The default value of the map means the name belongs to no element particle or
            // substitution-group member, so the wildcards must be tried instead.
            int index = counterMap.get(fp);
            SchemaType childType;
            if (index != counterMap.getDefaultValue())
            {
                if (count(index, elemName, location))
                {
                    ElementDecl decl = group.getDeclarationMap().get(fp);
                    // The child validator is left in childValidator, which the next lines use for
                    // the containing element and the annotation.
                    makeChildValidator(decl, elemName.getStructuredQName(), location, 0);
                    childValidator.setContainingElement(decl.getComponentName(), location);
                    childType = childValidator.getAnnotation();
                }
                else
                {
                    childType = recover();
                }
            }
            else
            {
                childType = null;
                IList<ElementWildcard> wildcards = group.getWildcards();
                // Wildcard slots come first, so the loop index is also the counter slot. Only the
                // first matching wildcard is counted, even when it has overflowed.
                for (int i = 0; i < wildcards.Count; i++)
                {
                    Wildcard w = wildcards[i].getWildcard();
                    if (w.matches(elemName, true, getConfiguration(), type))
                    {
                        if (count(i, elemName, location))
                        {
                            childType = processWildcardTerm(w, elemName, location);
                            // A lax validator is used when processing the wildcard term did not
                            // install a validator of its own.
                            if (childValidator == null)
                            {
                                childValidator = new LaxValidator(getNextReceiver());
                            }
                        }
                        else
                        {
                            childType = recover();
                        }
                        break;
                    }
                }
                // No wildcard of the group chose a type, so open content is tried; open-content
                // matches take no counter slot.
                if (childType == null)
                {
                    Wildcard open = type.getOpenContentWildcard();
                    if (open != null && open.matches(elemName, true, getConfiguration(), type))
                    {
                        childType = processWildcardTerm(open, elemName, location);
                        if (childValidator == null)
                        {
                            childValidator = new LaxValidator(getNextReceiver());
                        }
                    }
                    else
                    {
                        ValidationFailure err = new ValidationFailure(
                            "Element " + Err.wrap(elemName.getDisplayName(), Err.ELEMENT) +
                            " is not allowed in the content of " + getContainingElementName());
                        err.setConstraintReference(1, "cvc-complex-type", "2.4");
                        err.setSchemaType(type);
                        reportValidationError(err, true, location);
                        // Marks the element invalid, which later stops endElement from also
                        // reporting missing children.
                        locallyInvalid = true;
                        childType = recover();
                    }
                }
            }
            // The pipeline configuration and validation context are filled in only when the chosen
            // validator has none.
            if (childValidator.getPipelineConfiguration() == null)
            {
                childValidator.setPipelineConfiguration(getPipelineConfiguration());
            }
            if (childValidator.getValidationContext() == null)
            {
                childValidator.setValidationContext(getValidationContext());
            }
            // The child start goes on with the annotation chosen above, which is xs:anyType after
            // any error.
            base.startElement(elemName, childType, attributes, namespaces, location, properties);
        }

        /// <summary>Add one to the counter; false (after reporting) if maxOccurs is exceeded.</summary>
        private bool count(int index, NodeName elemName, Location location)
        {
            // The counter is raised before the check, so an overflowing child is still counted.
            // For example, with maxOccurs 1 a second b child makes the counter 2, which exceeds 1
            // and is reported. A maximum of -1 means unbounded.
            counts[index]++;
            int max = group.getMaxima()[index];
            if (max != -1 && counts[index] > max)
            {
                ValidationFailure err = new ValidationFailure(
                    "In content of " + getContainingElementName() + ": element " +
                    Err.wrap(elemName.getDisplayName(), Err.ELEMENT) + " appears more often than allowed (maxOccurs=" + max + ")");
                err.setConstraintReference(1, "cvc-complex-type", "2.4");
                err.setSchemaType(type);
                reportValidationError(err, true, location);
                locallyInvalid = true;
                return false;
            }
            return true;
        }

        private SchemaType recover()
        {
            // Falling back to xs:anyType keeps the rest of the child's subtree flowing without
            // further errors from this model.
            childValidator = new AnyTypeValidator(getNextReceiver());
            return AnyType.getInstance();
        }

        public override void characters(UnicodeString chars, Location locationId, int properties)
        {
            checkNoCharactersWhenNil(locationId);
            // Whitespace-only text is accepted even in element-only content. After an error the
            // text is still forwarded.
            if (!type.isMixedContent() && !Whitespace.isAllWhite(chars))
            {
                ValidationFailure err = new ValidationFailure(
                    "The content model for " + getContainingElementName() + " does not allow character content");
                err.setSchemaType(type);
                err.setConstraintReference(1, "cvc-complex-type", "2.3");
                reportValidationError(err, true, locationId);
            }
            nextReceiver.characters(chars, locationId, properties);
        }

        public override void endElement()
        {
            // The minima check is skipped for a nilled element, for an element already marked
            // invalid, and for an empty element whose whole group is optional.
            if (!isNilled() && !locallyInvalid && !(emptiable && !foundChildren))
            {
                int[] minima = group.getMinima();
                StructuredQName[] names = group.getNameCodes();
                StringBuilder missing = new StringBuilder();
                for (int i = 0; i < counts.Length; i++)
                {
                    if (counts[i] < minima[i])
                    {
                        if (missing.Length > 0)
                        {
                            missing.Append(", ");
                        }
                        // A null name marks a wildcard slot, so a generic phrase is used. Several
                        // missing particles are listed in one message, separated by commas.
                        missing.Append(names[i] == null ? "an element matching a wildcard" : Err.wrap(names[i].getDisplayName(), Err.ELEMENT));
                    }
                }
                if (missing.Length > 0)
                {
                    ValidationFailure err = new ValidationFailure(
                        "In content of " + getContainingElementName() + ": the content is incomplete; missing " + missing);
                    err.setConstraintReference(1, "cvc-complex-type", "2.4");
                    err.setSchemaType(type);
                    // The error is located at the containing element, falling back to no location
                    // when that is unknown.
                    reportValidationError(err, true, getContainingElementLocationId() ?? Loc.NONE);
                }
            }
            // The end tag is always forwarded, whether or not an error was reported.
            nextReceiver.endElement();
        }
    }
}
