using System;
using System.Collections.Generic;
using Saxon.Ejava.util;
using Saxon.Ejava.lang;
using Saxon.Ejavax.xml.transform;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.expr;
using Saxon.Hej.type;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.tree.util;
using Saxon.Hej.value;


using System.Linq;

namespace Saxon.Eej.ee.schema
{

    /// <summary>
    /// An instance of this class represents a schema component other than a simple type.
    /// Such components are shared between different schema instances the same
    /// configuration, which is why the name of the class mentions "Structure". However,
    /// in Saxon-EE this class is not immutable; it is possible to use interfaces provided
    /// to make controlled changes to a component.
    /// </summary>
    public abstract class SchemaStructure : UserSchemaComponent, Location, SourceLocator
    {

        public string getSystemId()
        {
            return systemId;
        }

        public string getPublicId()
        {
            return null;
        }

        public int getLineNumber()
        {
            return lineNumber;
        }

        public int getColumnNumber()
        {
            return -1;
        }

        public Location saveLocation()
        {
            return this;
        }

        /// <summary>
        /// Set location information
        /// </summary>
        /// <param name="locator">location information about the element this representation is of
        /// (if available)</param>
        public void setLocator(SourceLocator locator)
        {
            if (locator != null)
            {
                systemId = locator.getSystemId();
                lineNumber = locator.getLineNumber();
                if (locator is NodeInfo)
                {
                    generatedId = Navigator.getPath((NodeInfo)locator);
                }
            }
        }

        public void setSystemId(string systemId)
        {
            this.systemId = systemId;
        }

        public void setLineNumber(int lineNumber)
        {
            this.lineNumber = lineNumber;
        }

        public void setSchemaDocumentURI(string uri)
        {
            schemaDocumentURI = uri;
        }

        public string getSchemaDocumentURI()
        {
            return schemaDocumentURI;
        }

        public virtual void setGeneratedId(string generatedId)
        {
            this.generatedId = generatedId;
        }

        public string getGeneratedId()
        {
            return generatedId;
        }

        /// <summary>
        /// Check that this component is valid. The method should not be called until the component
        /// has been fully parsed. Validation takes place before references to other components
        /// have been resolved (fixup). After validation, fixup() is called to resolve references.
        /// Two-phase validation is designed to allow the resolution of cyclic references.
        /// </summary>
        public virtual bool validate(SchemaCompiler compiler)
        {
            return true;
        }

        public virtual Function getComponentAsFunction()
        {
            return null;
        }

        public virtual SchemaValidationStatus getValidationStatus()
        {
            return validationStatus;
        }

        /// <summary>
        /// Only the UNVALIDATED status counts as needing validation. Every other status, including
        /// invalid ones, counts as already handled.
        /// </summary>
        public bool isValidationNeeded()
        {
            return validationStatus == SchemaValidationStatus.UNVALIDATED;
        }

        public void setValidationStatus(SchemaValidationStatus status)
        {
            validationStatus = status;
        }

        public SchemaValidationStatus getFixupStatus()
        {
            return fixupStatus;
        }

        public void setFixupStatus(SchemaValidationStatus status)
        {
            fixupStatus = status;
        }

        public void setConfiguration(Saxon.Eej.config.EnterpriseConfiguration config)
        {
            this.config = config;
        }

        public Saxon.Eej.config.EnterpriseConfiguration getConfiguration()
        {
            return config;
        }

        public void setRedefinitionLevel(int level)
        {
            redefinitionLevel = level;
        }

        public int getRedefinitionLevel()
        {
            return redefinitionLevel;
        }

        /// <summary>
        /// Check for cycles in the definition of a schema component. XSD rules follow a general principle
        /// that they only permit definitions with a finite instance set. As a by-product of this, cycles
        /// are generally forbidden. In the case of a Model Group (which generates one element per instance),
        /// a cycle is permitted if the cycle includes at least one minOccurs=0 particle; for other components,
        /// the check is quite conservative, requiring no optional particles providing an escape from the cycle.
        /// </summary>
        /// <param name="references">One item in this list is allowed to refer to the object on which the method is called</param>
        /// <param name="compiler">the schema compiler</param>
        public virtual void lookForCycles(Stack<SchemaComponent> references, SchemaCompiler compiler)
        {
            // No action (at present) for components that cannot participate in a cycle
        }

        /** Resolve any references to other schema components
         * @param compiler to be notified of fixup errors
         * @return true if fixup succeeded; false if the component
         * is unusable and should not be used for validation
         */

        public virtual bool fixup(SchemaCompiler compiler)
        {
            return true;
        }

        /// <summary>
        /// Do any elaboration that requires the target namespace to have been fully resolved.
        /// Again, this is done only with components belonging to the namespaces being compiled;
        /// imported or included schemas have their components elaborated at load time.
        /// </summary>
        public virtual void elaborate(SchemaCompiler compiler)
        {
            // No action (at present) for components that do not require elaboration
        }

        /**
         * @param conditionText the actual text of a condition (e.g. expression in an xpath-default-namespace attribute,
         *                      or an xsl:if/@test attribute, or xsl:template/@match attribute)
         * @param nsResolver resolver for namespaces in scope for that condition
         * @param baseURI base URI of the document containing the expression
         * @return an extension function that can be used to inspect information about the condition; it is zero-arity
         * and takes a single string argument that indicates which property of the condition is required.
         */
        protected internal static Function makeXPathExpressionPropertyRecord(string conditionText, NamespaceResolver nsResolver, string baseURI)
        {
            CallableDelegate.Lambda lambda = (context, arguments) =>
            {
                string required = arguments[0].head().getStringValue();
                switch (required)
                {
                    case "namespace bindings":
                    {
                        IList<Item> list = new List<Item>();
                        // Each in-scope prefix becomes its own one-argument function answering
                        // "prefix" or "namespace". The lambda captures prefix, so each entry needs
                        // a fresh local copy.
                        IEnumerator<String> prefixIterator = nsResolver.iteratePrefixes();
                        while (prefixIterator.MoveNext())
                        {
                            string prefix = prefixIterator.Current;
                            Callable call = new CallableDelegate((context1, arguments1) =>
                            {
                                    string required1 = arguments1[0].head().getStringValue();
                                    switch (required1)
                                    {
                                        case "prefix":
                                            return new StringValue(prefix);
                                        case "namespace":
                                            return new AnyURIValue(nsResolver.getURIForPrefix(prefix, false));
                                        default:
                                            return EmptySequence.getInstance();
                                    }
                            });
                            list.Add(new CallableFunction(1, call, SpecificFunctionType.COMPONENT_FUNCTION_TYPE));
                        }

                        return SequenceExtent.makeSequenceExtent(list);
                    }
                    case "default namespace":
                        // The empty prefix is looked up with the default flag set to true, so this
                        // yields the default element namespace.
                        return new AnyURIValue(nsResolver.getURIForPrefix("", true));
                    case "base URI":
                        return new AnyURIValue(baseURI);
                    case "expression":
                        return new StringValue(conditionText);
                    default:
                        return EmptySequence.getInstance();
                }

            };
            Callable callable = new CallableDelegate(lambda);
            return new CallableFunction(1, callable, SpecificFunctionType.COMPONENT_FUNCTION_TYPE);
        }

        /**
         * Test whether we have the same location as another component.
         * Two components have the same location if both have a systemID and both have the same systemID and
         * either the two line numbers are the same OR all four line and column numbers are positive and the two line and
         * column numbers are the same; or if neither has a system ID but the two generated ids are the same.
         *
         * @param other the other component
         * @return true if the two components are considered to have the same location
         */

        public bool hasSameLocation(SchemaStructure other)
        {
            // The system ids must match first. A mismatch rules out a match even when the lines or
            // generated ids agree.
            if (!UserDefinedType.isSameURI(getSystemId(), other.getSystemId()))
            {
                return false;
            }
            // getColumnNumber always returns -1, so in practice this comparison reduces to the
            // line numbers alone.
            if (getLineNumber() >= 0 && other.getLineNumber() >= 0)
            {
                return getLineNumber() == other.getLineNumber() && getColumnNumber() == other.getColumnNumber();
            }
            else
            {
                // When line numbers are missing, the generated path is used instead. Two null ids
                // never match.
                return generatedId != null && other.generatedId != null && generatedId.Equals(other.generatedId);
            }
        }



        private string systemId;
        private int lineNumber;
        private string generatedId;
        private string schemaDocumentURI;
        private SchemaValidationStatus fixupStatus;
        private SchemaValidationStatus validationStatus;
        private Saxon.Eej.config.EnterpriseConfiguration config;
        private int redefinitionLevel;
    }

}
