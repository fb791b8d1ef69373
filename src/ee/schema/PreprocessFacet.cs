using System;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.type;
using Saxon.Hej.value;


namespace Saxon.Eej.ee.schema
{

    /// <summary>
    /// A preprocess facet, which transforms a value before validation and optionally back afterwards
    /// </summary>
    public class PreprocessFacet : Facet
    {


        /// <summary>
        /// The expression applied before validation. preprocess, serializeFacet and the "action"
        /// property all use it without a null check, so it must be set before any of them is
        /// called.
        /// </summary>
        internal Assertion action;

        /// <summary>
        /// The optional expression that maps a preprocessed value back. Null means no reverse
        /// mapping exists.
        /// </summary>
        internal Assertion reverseAction;



        /**
     * Creates an PreprocessFacet
     */

        public PreprocessFacet()
        {
        }


        /// <summary>
        /// Construct a PreprocessFacet
        /// </summary>
        /// <param name="action">the assertion expression to be used for preprocessing</param>
        /// <param name="reverseAction">the assertion expression to be used for postprocessing</param>
        public PreprocessFacet(Assertion action, Assertion reverseAction)
        {
            this.action = action;
            this.reverseAction = reverseAction;
        }

        /**
         * Returns whether or not this facet is constraining.
         *
         * @return False, always
         */

        public override bool isConstraining()
        {
            // A preprocess facet only rewrites the value and never rejects it, so it does not
            // count as a constraining facet.
            return false;
        }

        /**
         * Returns the string "preprocess"
         *
         * @return "preprocess"
         */

        public override string getName() {
            return "preprocess";
        }

        /**
         * Returns the value of this facet. The
         * value of a PreprocessFacet is always null, because it consists of XPath expressions.
         *
         * @return null
         */

        public override UnicodeString getValue() {
            // The facet's content is a pair of expressions rather than a lexical value, so no
            // string value exists to report.
            return null;
        }

        /**
         * Returns the action associated with this Preprocess action facet.
         *
         * @return the action, as an Assertion
         */

        public Assertion getAction()
        {
            return action;
        }

        /**
         * Returns the reverse action associated with this Preprocess action facet, if present
         *
         * @return the reverse action, as an Assertion, if present; otherwise null
         */

        public Assertion getReverseAction()
        {
            return reverseAction;
        }

        /**
         * Sets the action expression associated with this preprocess facet
         *
         * @param action the action expression as an Assertion
         */

        public void setAction(Assertion action)
        {
            this.action = action;
        }

        /**
         * Sets the reverse action expression associated with this preprocess facet
         *
         * @param action the reverse action expression
         */

        public void setReverseAction(Assertion action)
        {
            reverseAction = action;
        }

        /**
         * Checks whether this user-defined facet definition is valid for the given built-in or user-defined base type
         *
         * @param type     the type to which this constraint applies
         * @param base     the built-in type against which the facet restriction is to
         *                 be checked. Should be null if schema awareness is not available.
         * @param compiler The Compiler is used when an XPath expression needs to be pre-compiled
         */

        public override void checkFacetRestriction(UserSimpleType type, SimpleType @base, SchemaCompiler compiler)
        {
        }

        /**
         * Apply the preprocess facet to an input value, returning the preprocessed value
         *
         * @param input the value to be preprocessed
         * @return the preprocessed value
         * @throws ValidationException if preprocessing fails
         */

        public UnicodeString preprocess(UnicodeString input)
        {
            // Evaluates the action's XPath condition with the raw input bound to the value
            // variable, if one is declared, and returns the string value of the single result. A
            // failure in the expression is reported as a validation failure, not as a dynamic
            // error.
            Saxon.Hej.sxpath.XPathExpression expr = action.getCondition();
            try
            {
                var dynamicContext = expr.createDynamicContext();
                // When the assertion declares no value variable, the expression runs without the
                // input bound, so its result cannot depend on the value being preprocessed.
                if (action.getValueVariable() != null)
                {
                    dynamicContext.setVariable(action.getValueVariable(), new StringValue(input));
                }
                // evaluateSingle yields one item. Only its string value is kept, so a typed result
                // such as a number is flattened to its lexical form before validation.
                return expr.evaluateSingle(dynamicContext).getUnicodeStringValue();
            }
            catch (Saxon.Hej.trans.XPathException err)
            {
                // Wrapping the XPath error lets callers that handle validation failures treat a
                // faulty preprocessing step as an invalid value.
                throw new ValidationException(err);
            }
        }

        /**
         * Apply the reverse of the preprocess facet to an input value, converting the input value
         * back to its original form
         *
         * @param input the value to be postprocessed
         * @return the postprocessed value
         * @throws ValidationException if preprocessing fails
         */

        public UnicodeString postprocess(UnicodeString input)
        {
            // The reverse action is optional. Without one, postprocessing is the identity and the
            // preprocessed form is returned unchanged.
            if (reverseAction == null)
            {
                return input;
            }
            // This mirrors preprocess, but uses the reverse assertion and its own value variable.
            Saxon.Hej.sxpath.XPathExpression expr = reverseAction.getCondition();
            try
            {
                var dynamicContext = expr.createDynamicContext();
                if (reverseAction.getValueVariable() != null)
                {
                    dynamicContext.setVariable(reverseAction.getValueVariable(), new StringValue(input));
                }
                return expr.evaluateSingle(dynamicContext).getUnicodeStringValue();
            }
            catch (Saxon.Hej.trans.XPathException err)
            {
                throw new ValidationException(err);
            }
        }


        /**
         * Test a value against the facet; a preprocess facet accepts every value
         *
         * @param value the value to be tested, which must be an instance of the corresponding primitive type
         * @return true, always
         */

        public override bool testAtomicValue(AtomicValue value)
        {
            // Acceptance is decided by the other facets after preprocessing, so this facet passes
            // every value.
            return true;
        }

        /**
         * Export the contents of this facet in the form of a SchemaModelNode appropriate to the containing simple type.
         *
         * @param serializer helper class used to generate the serialized form of the schema
         * @throws Saxon.Hej.trans.XPathException if an error occurs
         */

        public override void serializeFacet(SchemaModelSerializer serializer)
        {
            // The element name comes from getName, so the serialized form uses the same
            // "preprocess" name reported for the facet.
            serializer.startElement(getName());
            if (isFixed())
            {
                serializer.emitAttribute("fixed", "true");
            }
            // The action is written first and the reverse action second, and only when present.
            // Readers of this form depend on that order to tell the two apart.
            action.serialize(serializer);
            if (reverseAction != null)
            {
                reverseAction.serialize(serializer);
            }

            serializer.endElement();
        }

        /**
         * Get the XDM data model representation of this constraining facet
         *
         * @return The XDM representation of the constraining facet
         */

        public override Function getFacetAsFunctionItem()
        {
            var thisFacet = this;
            // The returned function takes one property name and answers with that property. Any
            // name not listed here yields an empty sequence rather than an error.
            var callable = new CallableDelegate(delegate (Saxon.Hej.expr.XPathContext context, Sequence[] arguments)
            {
                String propertyName;
                propertyName = arguments[0].head().getStringValue();
                switch (propertyName)
                {
                    case "class":
                        return new StringValue(getName());
                    case "implementation":
                        // This exposes the facet object itself, wrapped as an external object, for
                        // callers that need the implementation.
                        return new ObjectValue<PreprocessFacet>(thisFacet);
                    case "action":
                        return action.getComponentAsFunction();
                    case "reverse action":
                        // As in postprocess, a missing reverse action is allowed; asking for
                        // "reverse action" then yields an empty sequence.
                        if (reverseAction == null)
                        {
                            return EmptySequence.getInstance();
                        }
                        return reverseAction.getComponentAsFunction();
                    case "fixed":
                        return BooleanValue.get(isFixed());
                }
                return EmptySequence.getInstance();
            });
            return new CallableFunction(1, callable, SpecificFunctionType.COMPONENT_FUNCTION_TYPE);
        }
    }
}
