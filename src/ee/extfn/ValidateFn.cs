/*
 * Implements saxon:validate, which checks a document, element or attribute node against the loaded
 * schemas. It returns a map with a "valid" flag, optionally the validated node, and on failure an
 * "errors" sequence with one map per problem. The second argument is an options map (buildTree,
 * type, processContents, expandDefaults) and the third is a map of validation parameters; both
 * feed one ParseOptions object. Documents and elements are copied through a validating receiver
 * that continues after errors, so every invalidity reaches LocalInvalidityHandler, which attaches
 * the element last recorded by the pipeline's copy informee and collects failures in a list shared
 * with call. Attributes are checked directly against a simple type or by name.
 */
using System;
using System.Collections.Generic;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.trace;
using Saxon.Hej.tree.util;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;
using Type = Saxon.Hej.type.Type;

namespace Saxon.Eej.ee.extfn
{

    public class ValidateFn : SystemFunction
    {

        /// <summary>
        /// Stores validation failures in a list owned by call instead of reporting them. Each
        /// failure is tagged with the node held in currentErrorNode, a list of at most one element
        /// that the copy-informee callback in call keeps up to date.
        /// </summary>
        private class LocalInvalidityHandler : StandardInvalidityHandler
        {
            internal IList<NodeInfo> currentErrorNode;

            internal IList<Invalidity> errorList;

            public LocalInvalidityHandler(Configuration config, IList<NodeInfo> currentErrorNode, IList<Invalidity> errorList)
                : base(config)
            {
                this.errorList = errorList;
                this.currentErrorNode = currentErrorNode;
            }


            /// <summary>
            /// Nothing needs preparing, because failures go straight into errorList.
            /// </summary>
            public override void startReporting(string systemId)
            {
            }

            /// <summary>
            /// Report an invalidity
            /// </summary>
            /// <param name="failure">Details of the invalidity being reported</param>
            /// <exception cref="XPathException">if an error occurs</exception>

            public override void reportInvalidity(Invalidity failure)
            {
                // When an element has been recorded, its location, absolute path and identity are
                // attached to the failure before it is stored; otherwise the failure is stored as
                // reported. The casts require every reported Invalidity to be a ValidationFailure.
                if (currentErrorNode.Count != 0)
                {
                    ((ValidationFailure)failure).setSourceLocator(currentErrorNode[0]);
                    ((ValidationFailure)failure).setPath(AbsolutePath.pathToNode(currentErrorNode[0]));
                    ((ValidationFailure)failure).setInvalidNode(currentErrorNode[0]);
                }
                errorList.Add(failure);
            }

            /// <summary>
            /// End reporting (used for collecting errors, allows an exception in which all
            /// the errors are wrapped to be returned)
            /// </summary>
            /// <exception cref="XPathException">if an error occurs</exception>

            public override Sequence endReporting()
            {
                // No combined result is built here; call reads errorList directly once the copy
                // has finished.
                return null;
            }
        }



        /// <summary>
        /// Options are read first, then ParseOptions and a pipeline are set up, and then the node
        /// kind picks the validation route. A bad option, an unknown type or an unsupported node
        /// kind is thrown as an XPathException rather than reported in the result map.
        /// </summary>
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            // Collects every failure: the invalidity handler adds those for elements and
            // documents, and the attribute branch adds its own directly.
            IList<Invalidity> errorList = new List<Invalidity>(5);

            // buildTree stays false unless the option is given explicitly, and it decides whether
            // the node is returned when there are errors. buildTreeRequired defaults to true and
            // decides whether a tree is built at all and whether the node is returned when valid.
            bool buildTree = false;
            NodeInfo validatedNode = null;


            Configuration config = context.getConfiguration();
            NodeInfo item = (NodeInfo)arguments[0].head();
            if (item == null)
            {
                return EmptySequence.getInstance();
            }

            SchemaType requiredType = null;
            // Validation starts as strict with default expansion; the options may switch it to lax
            // or turn expansion off.
            int validation = Validation.STRICT;
            bool expandDefaults = true;

            bool buildTreeRequired = true;

            if (arguments.Length >= 2)
            {
                MapItem options = (MapItem)arguments[1].head();
                Sequence buildTreeValue = options.get(new StringValue("buildTree"));
                // An absent key or an empty value leaves both buildTree flags at their defaults,
                // so buildTree:() behaves like omitting the option.
                if (buildTreeValue != null && buildTreeValue.head() != null)
                {
                    if (buildTreeValue is BooleanValue)
                    {
                        buildTreeRequired = ((BooleanValue)buildTreeValue).getBooleanValue();
                        buildTree = buildTreeRequired;
                    }
                    else
                    {
                        throw new XPathException("buildTree must be true() or false() or ()");
                    }
                }

                Sequence typeValue = options.get(new StringValue("type"));
                if (typeValue != null)
                {
                    if (typeValue is QNameValue)
                    {
                        // The QName must name a type known to the configuration; an unknown name
                        // fails with XPTY0004 rather than being ignored.
                        requiredType = config.getSchemaType(((QNameValue)typeValue).getStructuredQName());
                        if (requiredType == null)
                        {
                            throw new XPathException("Unknown type " + typeValue, "XPTY0004");
                        }
                    }
                    else
                    {
                        throw new XPathException("'type' option in second argument of saxon:validate() must be a QName", "XPTY0004");
                    }
                }

                // See if there was an option to override this default
                Sequence processContentsValue = options.get(new StringValue("processContents"));
                if (processContentsValue != null)
                {
                    if (processContentsValue is StringValue)
                    {
                        String mode = ((StringValue)processContentsValue).getStringValue();
                        // Only the exact strings "strict" and "lax" are accepted, and "strict"
                        // keeps the default.
                        if ("strict".Equals(mode))
                        {
                            // ok
                        }
                        else if ("lax".Equals(mode))
                        {
                            validation = Validation.LAX;
                        }
                        else
                        {
                            throw new XPathException("processContents must be 'strict' or 'lax'");
                        }
                    }
                    else
                    {
                        throw new XPathException("'processContents' option in second argument of saxon:validate() must be a string", "XPTY0004");
                    }
                }

                Sequence expandDefaultsValue = options.get(new StringValue("expandDefaults"));
                if (expandDefaultsValue != null)
                {
                    if (expandDefaultsValue is BooleanValue)
                    {
                        expandDefaults = ((BooleanValue)expandDefaultsValue).getBooleanValue();
                    }
                    else
                    {
                        throw new XPathException("processContents must be true() or false()");
                    }
                }
            }



            ValidationParams validationParams = new ValidationParams();
            if (arguments.Length >= 3)
            {
                // Each key of the third map becomes a QName: a QName key is used as is, and a
                // string key such as "limit" becomes a QName in no namespace with local name
                // limit. The values are stored unchanged as validation parameters under those
                // names.
                foreach (KeyValuePair entry in ((MapItem)arguments[2].head()).keyValuePairs())
                {
                    AtomicValue key = entry.key;
                    QNameValue keyQName;
                    if (key is QNameValue)
                    {
                        keyQName = (QNameValue)key;
                    }
                    else if (key is StringValue)
                    {
                        keyQName = new QNameValue("", "", key.getStringValue());
                    }
                    else
                    {
                        throw new XPathException("key value in third argument to saxon:validate must be a string or QName");
                    }
                    MapUtils.Put(validationParams, keyQName.getStructuredQName(), entry.value);
                }
            }
            else
            {
                validationParams = new ValidationParams();
            }



            // Gathers every validation setting for the validators; continuing after errors lets
            // one call report all invalidities instead of stopping at the first.
            ParseOptions options2 = new ParseOptions();
            options2.setValidationParams(validationParams);
            options2.setSchemaValidationMode(validation);
            options2.setTopLevelType(requiredType);
            options2.setExpandAttributeDefaults(expandDefaults);
            options2.setContinueAfterValidationErrors(true);

            // The copy informee writes this list and the invalidity handler reads it, so each
            // failure is tied to the element that was being copied when it was detected.
            IList<NodeInfo> currentErrorNode = new List<NodeInfo>(1);

            PipelineConfiguration pipe = context.getController().makePipelineConfiguration();
            pipe.setParseOptions(options2);
            pipe.setXPathContext(context);

            // Each call of the callback replaces the recorded element, so the list never holds
            // more than one entry.
            pipe.setCopyInformee(
                      (Func<NodeInfo, Object>)(element => {
                          currentErrorNode.Clear();
                          currentErrorNode.Add(element);
                          return null;
                      }));

            options2.setInvalidityHandler(new LocalInvalidityHandler(config, currentErrorNode, errorList));

            // Only document, element and attribute nodes are accepted; any other kind raises
            // XPTY0004.
            switch (item.getNodeKind())
            {

                case Type.ELEMENT:
                    SequenceReceiver receiver;
                    // When no tree is wanted, a Sink discards the validator's output; otherwise a
                    // SequenceCollector keeps it so the validated copy can be taken from it.
                    if (!buildTreeRequired)
                    {
                        receiver = new Sink(pipe);
                    }
                    else
                    {
                        receiver = new SequenceCollector(pipe);
                    }
                    // The element's own name is set as the required top-level element, and the
                    // copy keeps all namespaces so the validator sees the same in-scope bindings.
                    options2.setTopLevelElement(NameOfNode.makeName(item).getStructuredQName());
                    Receiver validator = config.getElementValidator(receiver, options2, Loc.NONE);
                    validator.setPipelineConfiguration(receiver.getPipelineConfiguration());
                    validator.setSystemId(item.getBaseURI());
                    item.copy(validator, CopyOptions.ALL_NAMESPACES, Loc.NONE);
                    if (buildTreeRequired)
                    {
                        // The collector's first item is the validated copy of the element.
                        validatedNode = (NodeInfo)((SequenceCollector)receiver).getFirstItem();
                    }
                    break;

                case Type.ATTRIBUTE:
                    // The attribute starts as untypedAtomic, and that remains its annotation on
                    // the returned copy if validation by name throws.
                    SimpleType annotation = BuiltInAtomicType.UNTYPED_ATOMIC;
                    // A simple type from the 'type' option takes precedence over validation by
                    // name. A failed content check becomes an XTTE1540 failure that carries the
                    // type and the path. The annotation is set to the required type even when the
                    // check fails.
                    if (requiredType is SimpleType)
                    {
                        annotation = (SimpleType)requiredType;
                        ValidationFailure failure = annotation.validateContent(
                                item.getUnicodeStringValue(),
                                DummyNamespaceResolver.getInstance(),
                                context.getConfiguration().getConversionRules());
                        if (failure != null)
                        {
                            // convert the failure into a validation exception
                            ValidationFailure f2 = new ValidationFailure("Attribute value " +
                                    Err.wrap(item.getUnicodeStringValue()) +
                                    " does not match the required type " +
                                    requiredType.getDescription() + ". " +
                                    failure.getMessage());
                            f2.setErrorCode("XTTE1540");
                            f2.setSchemaType(requiredType);
                            f2.setPath(AbsolutePath.pathToNode(item));
                            errorList.Add(f2);
                        }
                    }
                    else if (validation == Validation.STRICT ||
                            validation == Validation.LAX)
                    {
                        try
                        {
                            // Without a simple required type, the attribute is validated by its
                            // name and value in the current strict or lax mode, and the type
                            // returned becomes the annotation.
                            annotation = config.validateAttribute(
                                NameOfNode.makeName(item).getStructuredQName(),
                                item.getUnicodeStringValue(), validation);
                        }
                        catch (ValidationException ve)
                        {
                            // A failure thrown here is stored with the attribute as its invalid
                            // node, and the annotation stays untypedAtomic.
                            ValidationFailure f2 = ve.getValidationFailure();
                            f2.setInvalidNode(item);
                            errorList.Add(f2);
                        }
                    }
                    else
                    {
                        validatedNode = item;
                        break;
                    }
                    if (buildTreeRequired)
                    {
                        // The result is a new Orphan attribute node with the same name and value
                        // and the chosen annotation, not the original attribute.
                        Orphan o = new Orphan(config);
                        o.setNodeKind(Type.ATTRIBUTE);
                        o.setNodeName(NameOfNode.makeName(item));
                        o.setStringValue(item.getUnicodeStringValue());
                        o.setTypeAnnotation(annotation);
                        validatedNode = o;
                    }
                    else
                    {
                        validatedNode = null;
                    }
                    break;

                case Type.DOCUMENT:
                    SequenceReceiver newReceiver;
                    Receiver receiver2;
                    if (!buildTreeRequired)
                    {
                        newReceiver = new Sink(pipe);
                        receiver2 = (Receiver)newReceiver;
                    }
                    else
                    {
                        newReceiver = new SequenceCollector(pipe);
                        receiver2 = (Receiver)newReceiver;
                    }
                    // Follows the same route as for elements, but through a document validator
                    // that is given the node's base URI.
                    Receiver validator2 = config.getDocumentValidator(receiver2, item.getBaseURI(), options2, null);
                    validator2.setPipelineConfiguration(receiver2.getPipelineConfiguration());
                    validator2.setSystemId(item.getBaseURI());
                    item.copy(validator2, CopyOptions.ALL_NAMESPACES, Loc.NONE);
                    if (buildTreeRequired)
                    {
                        validatedNode = (NodeInfo)((SequenceCollector)receiver2).getFirstItem();
                    }

                    break;

                default:
                    throw new XPathException("Input to saxon:validate must be a document, element, or attribute node", "XPTY0004");
            }

            // Return the diagnostics
            DictionaryMap map = new DictionaryMap();
            // For a valid node the map has "valid" true and, unless buildTree was set to false,
            // the validated node.
            if (errorList.Count == 0)
            {
                if (buildTreeRequired)
                {
                    map.initialPut("node", validatedNode);
                }
                map.initialPut("valid", BooleanValue.TRUE);
                return map;
            }
            else
            {
                map.initialPut("valid", BooleanValue.FALSE);
                // With errors the node is included only when buildTree was explicitly true, so by
                // default an invalid result carries just "valid" and "errors".
                if (buildTree)
                {
                    map.initialPut("node", validatedNode);
                }
                IList<Item> errors = new List<Item>(errorList.Count);
                // Each failure becomes a map with a message that is always present. The code, spec
                // part, constraint name and clause, line, column, system and public ids, invalid
                // node and path are added only when present, with -1 marking an absent number.
                foreach (ValidationFailure failure in errorList)
                {
                    DictionaryMap errorMap = new DictionaryMap();
                    if (failure.getErrorCodeQName() != null)
                    {
                        errorMap.initialPut("code", new QNameValue(failure.getErrorCodeQName(), BuiltInAtomicType.QNAME));
                    }
                    errorMap.initialPut("message", new StringValue(failure.getMessage()));
                    if (failure.getSchemaPart() != -1)
                    {
                        errorMap.initialPut("specPart", new Int64Value(failure.getSchemaPart()));
                    }
                    if (failure.getConstraintName() != null)
                    {
                        errorMap.initialPut("constraint", new StringValue(failure.getConstraintName()));
                    }
                    if (failure.getConstraintClauseNumber() != null)
                    {
                        errorMap.initialPut("clause", new StringValue(failure.getConstraintClauseNumber()));
                    }
                    if (failure.getLineNumber() != -1)
                    {
                        errorMap.initialPut("line", new Int64Value(failure.getLineNumber()));
                    }
                    if (failure.getColumnNumber() != -1)
                    {
                        errorMap.initialPut("colummn", new Int64Value(failure.getColumnNumber()));
                    }
                    if (failure.getSystemId() != null)
                    {
                        errorMap.initialPut("systemId", new StringValue(failure.getSystemId()));
                    }
                    if (failure.getPublicId() != null)
                    {
                        errorMap.initialPut("publicId", new StringValue(failure.getPublicId()));
                    }
                    if (failure.getInvalidNode() != null)
                    {
                        errorMap.initialPut("node", (NodeInfo)failure.getInvalidNode());
                    }
                    if (failure.getPath() != null)
                    {
                        errorMap.initialPut("path", new StringValue(failure.getPath().getPathUsingUris()));
                    }
                    errors.Add(errorMap);
                }
                map.initialPut("errors", SequenceExtent.makeSequenceExtent(errors));
                return map;
            }

        }
    }
}
