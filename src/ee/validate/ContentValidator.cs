using System;
using System.Collections.Generic;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.sxpath;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Eej.ee.schema;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.ee.validate
{

    /// <summary>
    /// A ProxyReceiver that sits in a pipeline and checks that the content of an element
    /// conforms to its schema type.
    /// </summary>
    public abstract class ContentValidator : ValidatingFilter
    {

        /// <summary>
        /// Validator chosen for the current child element by makeChildValidator; stays null until
        /// that runs.
        /// </summary>
        protected internal ContentValidator childValidator;

        private StructuredQName containingElement;
        private Saxon.Hej.s9api.Location containingElementLocation;
        protected internal bool nilled;
        /// <summary>
        /// Starts as untyped so an element with no governing type still gets a non-null annotation.
        /// </summary>
        private SchemaType annotation = Untyped.getInstance();



        /// <summary>
        /// Possible values for the nillable property of an element particle
        /// </summary>
        public enum Nillability
        {
            IGNORED,
            ALLOWED,
            DISALLOWED
        }

        /// <summary>
        /// IGNORED is kept when there is no element declaration, because nillability is a property
        /// of the declaration.
        /// </summary>
        private Nillability nillability = Nillability.IGNORED;
        private ElementDecl elementDecl;

        /// <summary>
        /// List of diagnostic messages associated with this validation episode. This is available
        /// only when validation has failed; the messages are determined only if the receiver
        /// knows the caller isn't going to supply an error listener to catch them as they are
        /// thrown.
        /// </summary>

        protected internal IList<string> pendingMessages;
        private NamespaceResolver namespaceResolver;

        public ContentValidator(Receiver next) : base(next)
        {
        }

        /// <summary>
        /// Provide the element decl being validated
        /// </summary>

        protected internal void setElementDeclaration(ElementDecl decl)
        {
            this.elementDecl = decl;
        }

        /// <summary>
        /// Get the element decl being validated
        /// </summary>

        protected internal ElementDecl getElementDeclaration()
        {
            return elementDecl;
        }

        /// <summary>
        /// Get the type annotation of the element being validated
        /// </summary>
        /// <returns>the schema type to be used as the type annotation of the current element</returns>
        public abstract SchemaType getSchemaType();

        /// <summary>
        /// Get the validator to be used for a child element
        /// </summary>
        protected internal abstract ContentValidator getChildValidator();

        /// <summary>
        /// Records the element name and location so later error messages can point at the element
        /// itself and not at some child event.
        /// </summary>
        public void setContainingElement(StructuredQName name, Saxon.Hej.s9api.Location locationId)
        {
            this.containingElement = name;
            this.containingElementLocation = locationId;
        }

        public StructuredQName getContainingElement()
        {
            return containingElement;
        }

        public Saxon.Hej.s9api.Location getContainingElementLocationId()
        {
            return containingElementLocation;
        }

        /// <summary>
        /// Returns "element" with no name when none was set, so messages still read as a sentence.
        /// </summary>
        protected internal String getContainingElementName()
        {
            StructuredQName name = getContainingElement();
            if (name == null)
            {
                return "element";
            }
            else
            {
                return "element " + Err.wrap(name.getDisplayName(), Err.ELEMENT);
            }
        }

        internal void setNamespaceResolver(NamespaceResolver resolver)
        {
            namespaceResolver = resolver;
        }

        protected internal void setAnnotation(SchemaType annotation)
        {
            this.annotation = annotation;
        }

        protected internal SchemaType getAnnotation()
        {
            return annotation;
        }

        public NamespaceResolver getNamespaceResolver()
        {
            return namespaceResolver;
        }

        public void setNillability(Nillability nillability)
        {
            this.nillability = nillability;
        }

        public Nillability getNillability()
        {
            return nillability;
        }

        public void setNilled(bool nilled)
        {
            this.nilled = nilled;
        }

        public bool isNilled()
        {
            return nilled;
        }

        /// <summary>
        /// Notify the start of an element.
        /// </summary>
        /// <param name="elemName">the name of the element node</param>
        /// <param name="type">the type annotation of the element node</param>
        /// <param name="attributes">the attributes of the element node</param>
        /// <param name="namespaces">all in-scope namespaces for the element</param>
        /// <param name="location">the location of the element node</param>
        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes,
                 NamespaceMap namespaces, Saxon.Hej.s9api.Location location, int properties)
        {
            // Chosen before the attributes are processed, because attribute validation is handed
            // over to the child's validator.
            ContentValidator validator = getChildValidator();

            // The constraint checker gets the child's declaration only when one exists, so an
            // undeclared child leaves the previous declaration in place.
            if (getConstraintChecker() != null)
            {
                ElementDecl decl = validator.getElementDeclaration();
                if (decl != null)
                {
                    getConstraintChecker().setElementDeclaration(decl);
                }
            }

            // Attribute validation can add namespace bindings, for example ones needed by
            // defaulted QName-valued attributes; they are gathered here and merged into the
            // namespace map.
            IList<NamespaceBinding> newNamespaces = new List<NamespaceBinding>();
            // Set before validateAttributes so QName-typed attribute values resolve against the
            // in-scope namespaces of this element.
            validator.setNamespaceResolver(namespaces);
            AttributeMap newAttributes = validator.validateAttributes(
                attributes, newNamespaces);
            foreach (NamespaceBinding binding in newNamespaces)
            {
                // The map is rebuilt with each put, so the result has to be assigned back to
                // namespaces.
                namespaces = namespaces.put(binding.getPrefix(), binding.getURI());
            }

            // A validation error raised further down the pipeline is reported at this element's
            // location, and processing goes on instead of stopping.
            try
            {
                nextReceiver.startElement(elemName, type, newAttributes, namespaces,
                                       location, properties);
            }
            catch (ValidationException e)
            {
                reportValidationError(e.getValidationFailure(), true, location);
            }
        }

        /// <summary>
        /// Factory method to make a content validator.
        /// </summary>
        //     * @param decl             the schema declaration for this element. May be null if there is no
        //     *                         element declaration (which is a validity error, but in lax validation
        //     *                         mode, we continue anyway)
        //     * @param elementName      the name of the element. If the content validator is for wildcard validation
        //     *                         against a named type, then the element name may not match name of the
        //     *                         element declaration.
        //     * @param locationId       the location of the element in a source document (used for diagnostics)
        //     * @param validationContext contains information about the environment that might be needed
        //     *                         during validation
        //     * @param governingType    the schema type from the element decl
        //     * @param validation       the validation mode: DEFAULT, STRICT, LAX, or SKIP
        //     * @param pipe             the pipeline configuration
        //     * @param failures         the list of validation failures
        public static ContentValidator makeValidator(ElementDecl decl,
                              StructuredQName elementName,
                              Saxon.Hej.s9api.Location locationId,
                              ValidationContext validationContext,
                              SchemaType governingType,
                              int validation,
                              PipelineConfiguration pipe,
                              Receiver nextReceiver,
                              IList<ValidationFailure> failures)
        {

            // Each failing branch below adds to failures and returns null; the caller must check
            // failures, because a null result always comes with at least one failure.
            Configuration config = pipe.getConfiguration();
            ContentValidator validator;

            Nillability nillable = Nillability.IGNORED;
            // SKIP bypasses checking only when there is no governing type; SKIP with a type falls
            // through to the branches below.
            if (validation == Validation.SKIP && governingType == null)
            {
                validator = new SkipValidator(nextReceiver);
            }

            // if validation=lax, processing varies according to whether there is a declaration and
            // whether there is a type. In all cases, we need to allocate a validator to buffer the
            // content; and then we need to allocate a fitting validator based on the declaration/type info.

            else if (validation == Validation.BY_TYPE)
            {
                validator = makeValidatorForType(null, governingType, pipe, nextReceiver, failures);
                if (failures.Count != 0)
                {
                    return null;
                }

            }
            else if (decl == null)
            {
                // With no declaration, an explicit governing type, for example from xsi:type, is
                // still enough to validate against.
                if (governingType != null)
                {
                    validator = makeValidatorForType(
                            null, governingType, pipe, nextReceiver, failures);
                    if (failures.Count != 0)
                    {
                        return null;
                    }

                }
                else
                {
                    // With no type and no declaration, only strict mode fails; lax mode accepts
                    // the element and defers to LaxValidator.
                    if (validation == Validation.STRICT)
                    {
                        // strict validation has already been checked for statically. Unless all the element
                        // types were missing
                        ValidationFailure failure = new ValidationFailure(
                            "Cannot validate " + Err.wrap(elementName.getStructuredQName().getEQName(), Err.ELEMENT) +
                                    ": no element declaration available");
                        failure.setConstraintReference(1, "cvc-elt", "1");
                        // The error code depends on the host language: XSLT or XQuery.
                        failure.setErrorCode(pipe.isXSLT() ? "XTTE1512" : "XQDY0084");

                        failures.Add(failure);
                        return null;
                    }
                    else
                    {
                        // LaxValidator gets nextReceiver both as its downstream receiver and as
                        // its underlying receiver.
                        validator = new LaxValidator(nextReceiver);
                        validator.setUnderlyingReceiver(nextReceiver);
                    }
                }
            }
            else
            {
                // An abstract element may never appear in an instance, whatever type is supplied.
                if (decl.isAbstract())
                {
                    ValidationFailure failure = new ValidationFailure(
                        "Invalid element " + Err.wrap(elementName.getDisplayName(), Err.ELEMENT) +
                                ": the element is declared to be abstract");
                    failures.Add(failure);
                    return null;
                }
                // Nillability is fixed by the declaration here and later applied through
                // setNillability.
                nillable = decl.isNillable() ? Nillability.ALLOWED : Nillability.DISALLOWED;
                config.sealNamespace(decl.getTargetNamespace());

                // Get the element type
                SchemaType actualType;
                // xs:untypedAtomic is refused as a governing type before the declared type is
                // looked at.
                if (governingType != null && governingType.getFingerprint() == StandardNames.XS_UNTYPED_ATOMIC)
                {
                    ValidationFailure failure = new ValidationFailure(
                            "Cannot use xs:untypedAtomic as governing type for validation");
                    failures.Add(failure);
                    return null;
                }
                actualType = decl.getType();
                // Conditional type assignment runs only when there is an attribute inheritor,
                // because the test expressions are evaluated against a skeleton element that it
                // builds.
                if (validationContext.getAttributeInheritor() != null && decl.hasTypeAlternatives())
                {
                    try
                    {
                        actualType = getConditionalType(validationContext, decl);
                    }
                    catch (XPathException e)
                    {
                        ValidationFailure failure = new ValidationFailure(
                                "Failure during conditional type assignment: " + e.Message);
                        failures.Add(failure);
                        return null;
                    }
                }

                // Both an assigned type and a governing type exist: the governing type must be
                // validly derived from the declared one under the combined block sets, and then it
                // replaces the declared type.
                if (actualType != null && governingType != null)
                {
                    // xsi:type is present in the instance
                    int block = decl.getBlock() | actualType.getBlock();
                    try
                    {
                        config.checkTypeDerivationIsOK(governingType, actualType, block);
                    }
                    catch (SchemaException e)
                    {
                        ValidationFailure failure = new ValidationFailure(
                                "The xsi:type is not validly derived from the declared type. " + e.Message);
                        failure.setConstraintReference(1, "cvc-elt", "4.3");
                        failures.Add(failure);
                        return null;
                    }
                    // From here on the xsi:type wins over the declared type.
                    actualType = governingType;
                }

                // With no type at all, the element validates as xs:anyType.
                if (actualType == null)
                {
                    // no actual type defined, return default validator for governing type
                    if (governingType == null)
                    {
                        validator = new AnyTypeValidator(nextReceiver);
                    }
                    else
                    {
                        validator = makeValidatorForType(decl, governingType, pipe, nextReceiver, failures);
                        if (failures.Count != 0)
                        {
                            return null;
                        }
                    }
                }
                else if (actualType is UserComplexType && ((ComplexType)actualType).isAbstract())
                {
                    // Complex type is abstract. Not allowed
                    if (governingType == null)
                    {
                        ValidationFailure failure = new ValidationFailure(
                                "Cannot validate content against an abstract type");
                        failure.setConstraintReference(1, "cvc-complex-type", "1");
                        failures.Add(failure);
                        return null;
                    }
                    else
                    {
                        // If we're validating with a governing type, it's allowed
                        // to have a declared element whose type is abstract, and
                        // an xsi:type attribute will have triggered an exception
                        // earlier if necessary.

                        validator = makeValidatorForType(decl, governingType, pipe, nextReceiver, failures);
                        if (failures.Count != 0)
                        {
                            return null;
                        }
                    }
                }
                else
                {
                    // use the type annotation from the actual type defined
                    governingType = actualType;
                    validator = makeValidatorForType(decl, actualType, pipe, nextReceiver, failures);
                    if (failures.Count != 0)
                    {
                        return null;
                    }
                }
            }

            // Common settings are applied only to a validator that was actually built, because
            // every failure path above has already returned null.
            validator.setPipelineConfiguration(pipe);
            validator.setContainingElement(elementName.getStructuredQName(), locationId);
            validator.setValidationContext(validationContext);
            validator.setNillability(nillable);
            validator.setElementDeclaration(decl);
            // When there is no governing type, the annotation falls back to untyped.
            validator.setAnnotation((governingType != null ? governingType : Untyped.getInstance()));

            return validator;
        }

        /// <summary>
        /// Tries the type alternatives in order; the first one with no test, or whose test is true,
        /// gives the type. If none matches, the declared type is kept.
        /// </summary>
        private static SchemaType getConditionalType(ValidationContext validationContext, ElementDecl decl)
        {
            AttributeInheritor attributeInheritor = validationContext.getAttributeInheritor();
            SchemaType actualType = decl.getType();
            NodeInfo root = attributeInheritor.createSkeletonElementNode();
            foreach (TypeAlternative ta in decl.getTypeAlternatives())
            {
                XPathExpression test = ta.getCondition();
                // An alternative without a test is the default and always applies.
                if (test == null)
                {
                    actualType = ta.getSchemaType();
                    break;
                }
                else
                {
                    Controller controller = validationContext.getController();
                    XPathDynamicContext xpc = test.createDynamicContext(controller, root);
                    // The tests are evaluated against a skeleton element that holds only the
                    // inherited attributes, with the documents and validation parameters of the
                    // current context.
                    Assertion.setDocumentsAndCollections(controller.getConfiguration(), xpc);
                    ValidationParams localParams = attributeInheritor.getPipelineConfiguration().getParseOptions().getValidationParams();
                    ValidationParams.setValidationParams(ta.getParameters(), localParams, xpc);
                    try
                    {
                        if (ExpressionTool.effectiveBooleanValue(test.iterate(xpc)))
                        {
                            actualType = ta.getSchemaType();
                            break;
                        }
                    }
                    catch (XPathException err)
                    {
                        PipelineConfiguration pipe = attributeInheritor.getPipelineConfiguration();
                        XmlProcessingIncident incident = (XmlProcessingIncident)
                                new XmlProcessingIncident(
                                        "Dynamic error occurred during evaluation of Conditional Type Alternative test: " +
                                                err.Message)
                                        .asWarning();
                        incident.setCause(err);
                        pipe.getErrorReporter().report(incident);
                    }
                }
            }

            return actualType;
        }

        /// <summary>
        /// Dispatches on the kind of type: simple types and complex types with simple content both
        /// use SimpleContentValidator; empty, all-group and other complex content each have their
        /// own validator.
        /// </summary>
        public static ContentValidator makeValidatorForType(ElementDecl elementDecl,
          SchemaType schemaType, PipelineConfiguration pipe, Receiver nextReceiver, IList<ValidationFailure> failures)
        {
            ContentValidator validator;
            if (schemaType is SimpleType)
            {
                validator = new SimpleContentValidator(elementDecl, schemaType, nextReceiver);
            }
            else if (schemaType is AnyType)
            {
                validator = new AnyTypeValidator(elementDecl, nextReceiver);
            }
            else
            {

                // This check has to come before the ComplexType cast below, because
                // xs:untypedAtomic is not a complex type.
                if (schemaType.getFingerprint() == StandardNames.XS_UNTYPED_ATOMIC)
                {
                    ValidationFailure failure = new ValidationFailure(
                        "Cannot use xs:untypedAtomic as governing type for validation");
                    failures.Add(failure);
                    return null;
                }
                ComplexType type = (ComplexType)schemaType;
                // Abstractness is tested before simple content, so an abstract complex type with
                // simple content is rejected here.
                if (type.isAbstract())
                {
                    ValidationFailure failure = new ValidationFailure(
                        "Cannot validate content against an abstract type");
                    failure.setConstraintReference(1, "cvc-complex-type", "1");
                    failures.Add(failure);
                    return null;
                }
                else if (type.isSimpleContent())
                {
                    validator = new SimpleContentValidator(elementDecl, type, nextReceiver);
                }
                else if (type.isEmptyContent())
                {
                    validator = new EmptyContentValidator((UserComplexType)type, nextReceiver);
                }
                else if (type.isAllContent())
                {
                    validator = new AllElementValidator((UserComplexType)type, nextReceiver);
                }
                else
                {
                    validator = new ComplexContentValidator(elementDecl, (UserComplexType)type, nextReceiver);
                }
            }
            return validator;
        }

        /// <summary>
        /// Notify the end of the document
        /// </summary>
        public override void endDocument()
        {
            // Any invalidity that was collected but not yet reported is raised before the end of
            // the document is passed on.
            reportIfInvalid();

            nextReceiver.endDocument();
        }

        /// <summary>
        /// Create a validator for a child element
        /// </summary>
        /// <param name="decl">the declaration of the child element</param>
        /// <param name="locationId">location of the child element</param>

        protected internal void makeChildValidator(ElementDecl decl, StructuredQName elementName, Saxon.Hej.s9api.Location locationId, int process)
        {
            // Failures are reported without stopping. When no validator was built, a SkipValidator
            // takes its place so the subtree can still be passed through.
            IList<ValidationFailure> failures = new List<ValidationFailure>();
            childValidator = makeValidator(decl, elementName, locationId, getValidationContext(),
                    getValidationContext().getXSIType(), process, getPipelineConfiguration(), getNextReceiver(), failures);
            foreach (ValidationFailure failure in failures)
            {
                reportValidationError(failure, false, locationId);

                if (childValidator == null)
                {
                    // for example, xsi:nil attribute in error
                    childValidator = new SkipValidator(getNextReceiver());
                    childValidator.setValidationContext(getValidationContext());
                }
            }
            if (childValidator != null)
            {
                // Every child validator shares this validator's constraint checker, so identity
                // constraints cover the whole subtree.
                childValidator.setConstraintChecker(getConstraintChecker());
            }
        }

        /// <summary>
        /// Determine whether the element being validated is xsi:nil, and validate
        /// the attributes other than xsi:nil. Default implementation for element
        /// types that do not allow xsi:nil and have no attributes
        /// </summary>
        /// <param name="attributes">the attribute list as supplied to startElement()</param>
        /// <param name="additionalNamespaces">a list to which namespaces can be added</param>
        public virtual AttributeMap validateAttributes(AttributeMap attributes, IList<NamespaceBinding> additionalNamespaces)
        {
            return attributes;
        }

        /// <summary>
        /// Reports an error only when xsi:nil is true; otherwise child content is allowed.
        /// </summary>
        protected internal void checkNoChildrenWhenNil(Saxon.Hej.s9api.Location location)
        {
            if (nilled)
            {
                reportContentWhenNil("No child elements are allowed when xsi:nil is true", location);
            }
        }

        protected internal void checkNoCharactersWhenNil(Saxon.Hej.s9api.Location location)
        {
            if (nilled)
            {
                reportContentWhenNil("No character content is allowed when xsi:nil is true", location);
            }
        }

        private void reportContentWhenNil(String message, Saxon.Hej.s9api.Location location)
        {
            ValidationFailure failure = new ValidationFailure(message);
            failure.setConstraintReference(1, "cvc-elt", "3.2.1");
            failure.setSchemaType(getSchemaType());
            reportValidationError(failure, true, location);
        }


    }
}
