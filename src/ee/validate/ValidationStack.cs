/*
 * Keeps a stack of content validators, one per open element, so that each event is routed to the
 * validator of the innermost open element. Before an element starts, a caller may use setIsNilled
 * and setXsiValidationErrors; startElement reads both, and clears the nilled flag once the
 * element's validator is pushed. The outermost element's validator sends its output to this
 * stage's next receiver. Nested validators write wherever their parent's validator writes. The
 * validation context and identity-constraint checker inherited from ValidatingFilter are handed
 * down to validators that lack their own.
 */
using System.Collections.Generic;
using Saxon.Hej.@event;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Eej.ee.schema;

namespace Saxon.Eej.ee.validate
{
    /// <summary>
    /// The stage of a validation pipeline that holds one content validator per open element. Each
    /// element start goes to the validator of its parent, which checks it against the parent's
    /// content model and chooses the validator for the new element; that validator is then pushed
    /// and receives the element's content, and is popped at the element's end. For the outermost
    /// element this stage itself chooses the validator, from the global element declaration, the
    /// xsi:type or the required top-level type.
    /// </summary>
    public class ValidationStack : ValidatingFilter
    {
        /// <summary>
        /// Used for the outermost element only when no topLevelType is set; with a topLevelType the
        /// validator is made with Validation.BY_TYPE instead.
        /// </summary>
        private readonly int validation;
        /// <summary>
        /// When set, the outermost element is validated against this type, or against an xsi:type
        /// from the context if that type is validly derived from it.
        /// </summary>
        private readonly SchemaType topLevelType;
        /// <summary>
        /// Checked only against the outermost element; a mismatch is reported, but a validator is
        /// still chosen and validation goes on.
        /// </summary>
        private NodeName topLevelElement;
        /// <summary>
        /// Replaces the whole choice in makeOutermostValidator; it still receives a context,
        /// containing element and constraint checker there, unless the first two are already set.
        /// </summary>
        private ContentValidator initialValidator;
        /// <summary>
        /// Empty means no element is open; the top is the validator for the innermost open element.
        /// </summary>
        private readonly Stack<ContentValidator> stack = new Stack<ContentValidator>();
        /// <summary>
        /// Applies to the next startElement only; it is cleared after that element's validator is
        /// pushed.
        /// </summary>
        private bool isNilled;
        private IList<ValidationFailure> xsiValidationErrors;

        /// <summary>Create the stack.</summary>
        /// <param name="next">the receiver to which validated events are passed</param>
        /// <param name="validation">the validation mode for the outermost element (strict, lax or by type)</param>
        /// <param name="type">the type that the outermost element must have, or null</param>
        public ValidationStack(Receiver next, int validation, SchemaType type) : base(next)
        {
            this.validation = validation;
            topLevelType = type;
        }

        /// <summary>Require the outermost element to have this name.</summary>
        public void setTopLevelElement(NodeName name)
        {
            topLevelElement = name;
        }

        /// <summary>Use this validator for the outermost element instead of choosing one.</summary>
        public void setInitialValidator(ContentValidator validator)
        {
            initialValidator = validator;
        }

        /// <summary>Whether the element about to start has xsi:nil="true".</summary>
        public void setIsNilled(bool nilled)
        {
            isNilled = nilled;
        }

        /// <summary>Failures found in the xsi attributes of the element about to start.</summary>
        public void setXsiValidationErrors(IList<ValidationFailure> errors)
        {
            xsiValidationErrors = errors;
        }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes,
                                          NamespaceMap namespaces, Location location, int properties)
        {
            // These failures are reported as local to the element now starting, before its
            // validator is chosen.
            if (xsiValidationErrors != null)
            {
                foreach (ValidationFailure failure in xsiValidationErrors)
                {
                    reportValidationError(failure, true, location);
                }
            }
            ContentValidator child;
            // An empty stack means this is the outermost element.
            if (stack.Count == 0)
            {
                child = makeOutermostValidator(elemName, location);
                // The flag is set before checkNil, which may clear it again when the element may
                // not be nilled.
                child.setNilled(isNilled);
                checkNil(child, elemName, location);
                IList<NamespaceBinding> newNamespaces = new List<NamespaceBinding>();
                // The resolver is set before the attributes are validated, so the validator sees
                // the element's in-scope namespaces while checking them.
                child.setNamespaceResolver(namespaces);
                AttributeMap newAttributes = child.validateAttributes(attributes, newNamespaces);
                // Bindings the validator added during attribute validation are merged into the
                // namespace map before the start event is passed on.
                foreach (NamespaceBinding binding in newNamespaces)
                {
                    namespaces = namespaces.put(binding.getPrefix(), binding.getURI());
                }
                try
                {
                    // The annotation comes from the chosen validator; the incoming type argument
                    // is ignored for the outermost element.
                    nextReceiver.startElement(elemName, child.getAnnotation(), newAttributes, namespaces, location, properties);
                }
                catch (ValidationException e)
                {
                    // With an invalidity handler, a downstream failure is counted and validation
                    // continues; without one, reportValidationError throws it again.
                    reportValidationError(e.getValidationFailure(), true, location);
                }
            }
            else
            {
                ContentValidator parent = stack.Peek();
                // The parent checks this element against its content model and forwards the start
                // event to its own receiver before it is asked for the child's validator.
                parent.startElement(elemName, type, attributes, namespaces, location, properties);
                child = parent.getChildValidator();
                if (child == null)
                {
                    // The replacement writes to the parent's receiver, so the element's events
                    // still reach the same downstream stage.
                    child = new SkipValidator(parent.getNextReceiver());
                    child.setPipelineConfiguration(getPipelineConfiguration());
                    child.setValidationContext(getValidationContext());
                }
                if (child.getValidationContext() == null)
                {
                    child.setValidationContext(parent.getValidationContext());
                }
                child.setNilled(isNilled);
                checkNil(child, elemName, location);
            }
            // Cleared here so that a later element is not treated as nilled.
            isNilled = false;
            stack.Push(child);
        }

        /// <summary>Choose the validator of the outermost element.</summary>
        private ContentValidator makeOutermostValidator(NodeName elemName, Location location)
        {
            // Names are compared as structured QNames, so a different prefix for the same
            // namespace is not a mismatch.
            if (topLevelElement != null && !topLevelElement.getStructuredQName().Equals(elemName.getStructuredQName()))
            {
                ValidationFailure failure = new ValidationFailure(
                    "The document element is " + Err.wrap(elemName.getDisplayName(), Err.ELEMENT) +
                    ", but the required element is " + Err.wrap(topLevelElement.getDisplayName(), Err.ELEMENT));
                failure.setConstraintReference(1, "cvc-elt", "1");
                reportValidationError(failure, true, location);
            }
            ContentValidator validator = initialValidator;
            if (validator == null)
            {
                ValidationContext vc = getValidationContext();
                SchemaType xsiType = vc == null ? null : vc.getXSIType();
                IList<ValidationFailure> failures = new List<ValidationFailure>();
                if (topLevelType != null)
                {
                    // For example, if the required type is T and the xsi:type is U, U governs; if
                    // U is not derived from T, a cvc-elt 4.3 failure is recorded and T governs
                    // instead.
                    SchemaType governing = xsiType ?? topLevelType;
                    if (xsiType != null)
                    {
                        try
                        {
                            getConfiguration().checkTypeDerivationIsOK(xsiType, topLevelType, 0);
                        }
                        catch (SchemaException e)
                        {
                            ValidationFailure f = new ValidationFailure(
                                "The xsi:type is not validly derived from the required type. " + e.Message);
                            f.setConstraintReference(1, "cvc-elt", "4.3");
                            failures.Add(f);
                            governing = topLevelType;
                        }
                    }
                    validator = ContentValidator.makeValidator(null, elemName.getStructuredQName(), location, vc,
                        governing, Validation.BY_TYPE, getPipelineConfiguration(), nextReceiver, failures);
                }
                else
                {
                    // With no required type, the global declaration for the element's name is
                    // looked up; the xsi:type and this stack's validation mode go to makeValidator
                    // as they stand.
                    ElementDecl decl = (ElementDecl)getConfiguration().getElementDeclaration(elemName.getStructuredQName());
                    validator = ContentValidator.makeValidator(decl, elemName.getStructuredQName(), location, vc,
                        xsiType, validation, getPipelineConfiguration(), nextReceiver, failures);
                }
                // Failures collected by makeValidator are reported only after it returns, each as
                // local to the outermost element.
                foreach (ValidationFailure failure in failures)
                {
                    reportValidationError(failure, true, location);
                }
                if (validator == null)
                {
                    // The element cannot be validated; its content is passed on without checks.
                    validator = new SkipValidator(nextReceiver);
                    validator.setPipelineConfiguration(getPipelineConfiguration());
                    validator.setValidationContext(vc);
                }
            }
            // Values already set on the validator are kept, so those of an initialValidator are
            // not overwritten.
            if (validator.getValidationContext() == null)
            {
                validator.setValidationContext(getValidationContext());
            }
            if (validator.getContainingElement() == null)
            {
                validator.setContainingElement(elemName.getStructuredQName(), location);
            }
            // Unlike the context, the checker is always replaced by this filter's one, which may
            // come from the validation context.
            validator.setConstraintChecker(getConstraintChecker());
            if (getConstraintChecker() != null && validator.getElementDeclaration() != null)
            {
                getConstraintChecker().setElementDeclaration(validator.getElementDeclaration());
            }
            return validator;
        }

        private void checkNil(ContentValidator child, NodeName elemName, Location location)
        {
            // Only a validator reporting DISALLOWED triggers this; after the cvc-elt 3.1 failure
            // the element is treated as not nilled.
            if (isNilled && child.getNillability() == ContentValidator.Nillability.DISALLOWED)
            {
                ValidationFailure failure = new ValidationFailure(
                    "Element " + Err.wrap(elemName.getDisplayName(), Err.ELEMENT) +
                    " has xsi:nil=\"true\" but is not declared as nillable");
                failure.setConstraintReference(1, "cvc-elt", "3.1");
                reportValidationError(failure, true, location);
                child.setNilled(false);
            }
        }

        public override void characters(UnicodeString chars, Location locationId, int properties)
        {
            // Text outside any element goes straight to the next receiver without validation.
            if (stack.Count == 0)
            {
                nextReceiver.characters(chars, locationId, properties);
            }
            else
            {
                stack.Peek().characters(chars, locationId, properties);
            }
        }

        public override void endElement()
        {
            // Each endElement must pair with an earlier startElement; the validator is popped
            // first, so the next event goes to its parent.
            ContentValidator validator = stack.Pop();
            validator.endElement();
        }
    }
}
