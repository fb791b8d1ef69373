/*
 * Validates the events of one element whose type has complex content, checking each child element
 * against the type's finite-state content model and passing the events on to the next receiver.
 * startElement looks up a transition from the current state using the child's fingerprint. A
 * matching edge advances the state and picks a child validator; a miss falls back to the open
 * content wildcard, and failing that reports an error and switches to recovery, where the child is
 * validated against a context-determined type or anyType. characters accepts text only in mixed
 * content or as whitespace, and buffers mixed text when a fixed or default value exists.
 * endElement checks the fixed value, supplies the default and requires a final state, using
 * supplyReasonForNonMatch to build diagnostics from the state's outgoing edges.
 */
using System;
using System.Collections.Generic;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.expr.sort;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.regex;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.style;
using Saxon.Hej.trans;
using Saxon.Hej.tree;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Eej.ee.schema;
using Saxon.Eej.ee.schema.fsa;
using Saxon.Eej.ee.stream.watch;
using Saxon.Ejava.lang;
using Saxon.Ejava.util;
using Saxon.Ejava.util.function;

namespace Saxon.Eej.ee.validate
{
    ////<summary>
    ////  A ComplexContentValidator is a ContentValidator used for validating an element that is
    ////  defined to have complex content (element-only or mixed content)
    ////</summary>

    /** A ComplexContentValidator is a ContentValidator used for validating an element that is
      * defined to have complex content (element-only or mixed content)
      */

    public class ComplexContentValidator: AttributeValidator
    {

        /// <summary>
        /// Complex type being validated against; setSchemaType replaces it together with mixed,
        /// state, the annotation and the attribute group, so these five always describe the same
        /// type.
        /// </summary>
        private UserComplexType type;
        /// <summary>
        /// Cached from the type: when true, any text is accepted and forwarded; when false, only
        /// whitespace is tolerated.
        /// </summary>
        private bool mixed;
        /// <summary>
        /// String form of the declaration's fixed value, or null. When set, no child element is
        /// accepted and the buffered text must equal it at endElement.
        /// </summary>
        private UnicodeString fixedValue = null;
        /// <summary>
        /// Lexical default from the declaration, or null; emitted at endElement only if no child
        /// element arrived, no text was buffered and the element is not nilled.
        /// </summary>
        private UnicodeString defaultValue = null;
        /// <summary>
        /// Current state of the content-model automaton. It starts at the type's initial state,
        /// each accepted child advances it, and it must be a final state when the element ends.
        /// </summary>
        private State state;
        /// <summary>
        /// When true, whitespace-only text in element-only content is dropped instead of being
        /// forwarded.
        /// </summary>
        private bool ignoreIgnorable = false;
        /// <summary>
        /// Created lazily and filled only in mixed content when a fixed or default value exists;
        /// endElement compares it with the fixed value or tests it for emptiness.
        /// </summary>
        private UnicodeBuilder buffer;
        private bool foundChildren = false;
        /// <summary>
        /// Holds -1 until the first child is accepted. The error messages read -1 as "first child"
        /// or "empty content".
        /// </summary>
        private int previousElement = -1; // fingerprint of the previous child element within the current parent

        /**
         * Create a complex content validator
         * @param declaration the element declaration
         * @param type the complex type against which the validation is taking place
         * @param next the next receiver in the pipeline
         */

        public ComplexContentValidator(ElementDecl declaration, UserComplexType type, Receiver next)
            : base(next)
        {
            // Runs before the declaration is read so that state and the attribute group are ready.
            // A null declaration leaves both fixed and default null, which turns off the
            // fixed-value checks and default insertion.
            setSchemaType(type);
            if (declaration != null) {
                defaultValue = declaration.getDefaultValueLexicalForm();
                AtomicSequence fixedSequence = declaration.getFixedValue();
                if (fixedSequence != null) {
                    // Only the string value is kept, because endElement compares it with the
                    // concatenated text by string equality.
                    this.fixedValue = fixedSequence.getUnicodeStringValue();
                }
            }
        }

        public override void setPipelineConfiguration(PipelineConfiguration pipe)
        {
            base.setPipelineConfiguration(pipe);
            // Whitespace in element-only content is discarded unless the configured
            // space-stripping rule is the "no elements" rule; with that rule ignoreIgnorable is
            // false and whitespace is passed through.
            ignoreIgnorable = !(getConfiguration().getParseOptions().getSpaceStrippingRule() == NoElementsSpaceStrippingRule.getInstance());
        }

        /// <summary>
        /// Resets the automaton to the type's initial state, so calling it after children have been
        /// seen would restart content matching from the beginning.
        /// </summary>
        public void setSchemaType(UserComplexType type)
        {
            this.type = type;
            mixed = type.isMixedContent();
            state = type.getInitialState();
            setAnnotation(type);
            setAttributeGroup(type.getCombinedAttributeGroup());
        }

        public override SchemaType getSchemaType()
        {
            return type;
        }

        ////<summary>
        ////  Start of an element within the content model of the complex type.
        ////  Checks that the child element is permissible, and checks that it is itself
        ////  valid against its own declared type.
        ////</summary>
        ////<param name="nameCode"> the name of the child element</param>
        ////<param name="elemType">  type annotation of the child element</param>
        ////<param name="attributes"> the list of attributes of this element event, not including namespace
        ////  attributes but including default attributes</param>
        ////<param name="namespaces"> the in-scope namespaces for this element event (not just the
        ////  ones that are newly declared on this element event)</param>
        ////<param name="location"> the location of the element</param>
        ////<param name="properties"> Bit-significant properties of the element node</param>
        ////<exception cref="XPathException">  if this element is not valid at this point in the sequence of child elements</exception>
        public override void startElement(NodeName elemName, SchemaType elemType,
                                           AttributeMap attributes, NamespaceMap namespaces,
                                           Location location, int properties)
        {
            // The flag stays set for the rest of this element, so endElement also skips its
            // final-state check; the error already reported is not repeated.
            if (locallyInvalid)
            {
                // if an element was not valid, we validate its children against an anyType
                // validator. This avoids spurious errors about child elements not being
                // permitted
                recover(elemName, attributes, namespaces, location, properties);
                return;
            }

            // A fixed value means the content must be text only, so any child element is an error.
            // The child is reported, the parent marked invalid, and the child still validated
            // through recovery.
            if (fixedValue != null)
            {
                var err = new ValidationFailure(
                        "Element " + Err.wrap(elemName.getDisplayName(), Err.ELEMENT)
                                + " cannot appear here, because the containing " + getContainingElementName()
                                + " element has fixed content"
                );
                err.setConstraintReference(1, "cvc-elt", "5.2.2.1");
                err.setSchemaType(type);
                reportValidationError(err, true, location);
                locallyInvalid = true;
                recover(elemName, attributes, namespaces, location, properties);
                return;
            }

            // Set before the content model is consulted, so even a child that is later rejected
            // stops the default value from being inserted.
            foundChildren = true;
            // The fingerprint is the key for transitions in the automaton and is also remembered
            // in previousElement for the messages.
            int requestedFingerprint = elemName.obtainFingerprint(getNamePool());

            // See if the child element is acceptable
            Edge edge = state.getTransition(requestedFingerprint, type);

            // No edge for this name. The open content wildcard may still admit the element, either
            // anywhere (interleaved) or only after the model is complete (suffix).
            if (edge == null) {
                // No transition on this event. First look to see if there is an openContent wildcard

                Wildcard wildcard = type.getFiniteStateMachine().getOpenContentWildcard();
                if (wildcard != null && wildcard.matches(elemName, true, getConfiguration(), type)) {
                    // Interleaved open content accepts the element in any state without moving the
                    // automaton, and the child is validated laxly against whatever
                    // processWildcardTerm chooses.
                    if (type.getFiniteStateMachine().isOpenContentInterleaved()) {
                        // the element wildcard is interleaved with the rest of the content model
                        childValidator = new LaxValidator(getNextReceiver());
                        SchemaType childType = processWildcardTerm(wildcard, elemName, location);
                        base.startElement(elemName, childType, attributes, namespaces, location, properties);
                        return;
                    } else if (state.isFinalState()) {
                        // the element wildcard is suffix open content, and we are in a final state
                        state = SuffixState.getInstance();
                        childValidator = new LaxValidator(getNextReceiver());
                        SchemaType childType = processWildcardTerm(wildcard, elemName, location);
                        base.startElement(elemName, childType, attributes, namespaces, location, properties);
                        return;
                    }
                }


                // the open content wildcard isn't available to match this element
                var err = new ValidationFailure(supplyReasonForNonMatch(elemName));


                err.setConstraintReference(1, "cvc-complex-type", "2.4");

                err.setSchemaType(type);
                reportValidationError(err, true, location);
                locallyInvalid = true;
                recover(elemName, attributes, namespaces, location, properties);
                return;
            } else {
                try {
                    // Recorded before makeTransition, so previousElement holds this child's
                    // fingerprint even if the transition throws.
                    previousElement = requestedFingerprint;
                    // makeTransition can throw ValidationException. The failure it carries is then
                    // reported with this type attached, the element marked invalid and the child
                    // recovered.
                    state = edge.makeTransition(state);
                } catch (ValidationException err) {
                    string msg = err.Message;
                    if (getContainingElement() != null) {
                        msg = "In content of " + getContainingElementName()
                                + ": " + msg;
                    }
                    ValidationFailure vf = err.getValidationFailure();
                    vf.setSchemaType(type);
                    reportValidationError(vf, true, location);
                    locallyInvalid = true;
                    recover(elemName, attributes, namespaces, location, properties);
                    return;
                }

                // The edge's term decides how the child is validated. An element declaration
                // builds a child validator from that declaration; a wildcard term is resolved by
                // processWildcardTerm.
                Term part = edge.getTerm();

                SchemaType childType;

                if (part is ElementDecl) {
                    ElementDecl edecl = (ElementDecl)part;
                    // The next two lines read childValidator, which makeChildValidator fills. The
                    // child's annotation comes from that validator.
                    makeChildValidator(edecl, elemName.getStructuredQName(), location, 0);
                    childValidator.setContainingElement(edecl.getComponentName(), location);
                    childType = childValidator.getAnnotation();
                } else {
                    Wildcard wParticle = (Wildcard)part;
                    childType = processWildcardTerm(wParticle, elemName, location);
                    // If processWildcardTerm left no child validator in place, the child is
                    // validated laxly.
                    if (childValidator == null) {
                        childValidator = new LaxValidator(getNextReceiver());
                    }
                }

            
                // The child start event goes through the base class with the chosen type
                // annotation.
                base.startElement(elemName, childType, attributes, namespaces, location, properties);
            }
        }

        /// <summary>
        /// Builds the message for a content-model mismatch. A null nodeName means the element ended
        /// in a non-final state. specificInformation records whether a targeted explanation was
        /// found; if not, a generic list of the names and wildcards the current state would accept
        /// is appended at the end.
        /// </summary>
        private string supplyReasonForNonMatch(NodeName nodeName)
        {

            // Gives -1 when there is no name. Only the branches with a name use the value.
            int childFingerprint = (nodeName==null ? -1 : nodeName.obtainFingerprint(getNamePool()));
            StringBuilder message = new StringBuilder(64);
            if (getContainingElement() != null)
            {
                message.append("In content of ").append(getContainingElementName()).append(": ");
            }


            bool specificInformation = false;
            if (nodeName == null) {
                // No name and no accepted child means the element ended with no element content at
                // all.
                if (previousElement == -1) {
                    message.append("Empty content is not allowed. ");
                } else {
                    message.append("The content is incomplete. ");
                    // identify the terminal states from which we could have reached a final state
                    try {
                        StructuredQName result;
                        StructuredQName legalFollower = null;
                        HashSet<StructuredQName> suggestions = new HashSet<StructuredQName>();
                        // For each element edge out of the current state, checks whether taking it
                        // reaches a final state. Example: for a sequence (a, b) after only a, the
                        // b edge ends in a final state, giving "It would be valid if followed by
                        // b".
                        foreach (Edge e in state.getEdges())
                        {
                            if (e.getParticle() is ElementParticle)
                            {
                                result = e.getParticle().getTargetComponentName();
                                int elementFingerprint = ((ElementParticle)e.getParticle()).getDeclaration().getFingerprint();
                                if (state.getTransition(elementFingerprint, type)
                                        .getTargetState().isFinalState())
                                {
                                    suggestions.Add(result);
                                    // The set removes duplicate names; legalFollower keeps the
                                    // first one found, for the one-name and many-name messages.
                                    if (legalFollower == null)
                                    {
                                        legalFollower = result;
                                    }
                                }
                            }
                        }
                        if (suggestions.Count != 0) {
                            // One name is shown alone, more than five are cut to a single example,
                            // and two to five are listed in full.
                            if (suggestions.Count == 1) {
                                message.append("It would be valid if followed by ")
                                        .append(Err.wrap(legalFollower.getEQName(), Err.ELEMENT)).append(". ");
                            } else if (suggestions.Count > 5) {
                                message.append("It would be valid if followed by another element, for example ")
                                        .append(Err.wrap(legalFollower.getEQName(), Err.ELEMENT)).append(". ");
                            } else {
                                message.append("It would be valid if followed by one of: ");
                                bool first = true;
                                foreach (StructuredQName q in suggestions)
                                {
                                    if (!first) {
                                        message.append(", ");
                                    }
				                    message.append(Err.wrap(q.getEQName(), Err.ELEMENT));
				                    first = false;
			                    }
			                    message.append(". ");
		                    }
		                    specificInformation = true;
	                    }
                    } catch (MissingComponentException) {
                        // no action
                    }
                }
            } else if (state is SuffixState) {
                // we are trying a node that matched the suffix wildcard against an element declaration
                message.append("The content model does not allow element ")
                    .append(Err.wrap(nodeName.getStructuredQName().getDisplayName(), Err.ELEMENT))
                    .append(" to appear after an element that matches the suffix open content wildcard. ");
                // A complete explanation, so the generic list of expected elements is not
                // appended.
                specificInformation = true;
            } else {
                message.append("The content model does not allow element ");
                message.append(Err.wrap(nodeName.getStructuredQName().getDisplayName(), Err.ELEMENT));
                // previousElement still -1 means the child was rejected as the first child.
                if (previousElement == -1) {
                    message.append(" to appear as the first child. ");
                } else if (previousElement == childFingerprint) {
                    // repeated child element
                    try {
                        // The same element repeated: the particle's cardinality decides between
                        // "this many times" (a repeat is allowed but not this count) and "more
                        // than once". A missing component falls back to the latter.
                        if (Cardinality.allowsMany(type.getElementParticleCardinality(
                                childFingerprint, false))) {
                            message.append(" to appear this many times. ");
                        } else {
                            message.append(" to appear more than once. ");
                        }
                    } catch (MissingComponentException) {
                        message.append(" to appear more than once. ");
                    }
                    specificInformation = true;
                } else {
                    message.append(" to appear immediately after element ");
                    message.append(Err.wrap(
                            getNamePool().getDisplayName(previousElement), Err.ELEMENT));
                    message.append(". ");
                }
                try {
                    // Runs only when the type has a particle for this child somewhere. It collects
                    // the element edges from the current state whose target state would accept the
                    // child. Example: for a sequence (a, b, c), a c after a finds the b edge,
                    // giving "It must be preceded by b".
                    if (!specificInformation && type.getElementParticleType(childFingerprint, false) != null) {
                        StructuredQName result;
                        StructuredQName legalPredecessor = null;
                        HashSet<StructuredQName> suggestions = new HashSet<StructuredQName>();
                        foreach (Edge e in state.getEdges())
                        {
                            if (e.getParticle() is ElementParticle)
                            {
                                result = e.getParticle().getTargetComponentName();
                                int elementFingerprint = ((ElementParticle)e.getParticle()).getDeclaration().getFingerprint();
                                Edge followingEdge = state.getTransition(elementFingerprint, type)
                                    .getTargetState().getTransition(childFingerprint, type);
                                if (followingEdge != null)
                                {
                                    suggestions.Add(result);
                                    if (legalPredecessor == null)
                                    {
                                        legalPredecessor = result;
                                    }
                                }
                            }
                        }
                        if (suggestions.Count != 0) {
                            if (suggestions.Count == 1) {
                                message.append("It must be preceded by ")
                                        .append(Err.wrap(legalPredecessor.getEQName(), Err.ELEMENT)).append(". ");
                            } else if (suggestions.Count > 5) {
                                message.append("It must be preceded by another element, for example ")
                                        .append(Err.wrap(legalPredecessor.getEQName(), Err.ELEMENT)).append(". ");
                            } else {
                                message.append("It must be preceded by one of: ");
                                bool first = true;
                                foreach (StructuredQName q in suggestions)
                                {
                                    if (!first) {
                                        message.append(", ");
                                    }
                                    // Names in the same namespace as the offending child are shown
                                    // by local name alone, to keep the list short.
                                    if (q.getURI().Equals(nodeName.getURI())) {
                                        message.append(Err.wrap(q.getLocalPart(), Err.ELEMENT));
                                    } else {
                                        message.append(Err.wrap(q.getEQName(), Err.ELEMENT));
                                    }
                                    first = false;
                                }
                                message.append(". ");
                            }
                            specificInformation = true;
                        }
                    }
                } catch (MissingComponentException) {
                    // there isn't a most-recent element child
                }

                // if there are candidates with the right name but the wrong namespace,
                if (!specificInformation) {
                    // Looks for an edge whose local name equals the child's, to report a namespace
                    // mismatch. Only the first such edge is reported, and an empty URI is written
                    // as "no namespace".
                    string localName = nodeName.getLocalPart();
                    string uri = nodeName.getURI();
                    foreach (Edge e in state.getEdges())
                    {
                        if (e.getParticle() is ElementParticle &&
                            ((ElementParticle)e.getParticle()).getName().Equals(localName))
                        {
                            string suggestion = ((ElementParticle)e.getParticle()).getNamespaceURI();
                            message.append("The element is in ")
                                    .append(("".Equals(uri) ? "no namespace" :
                                                "namespace " + uri))
                                    .append(" but it should be in ")
                                    .append(("".Equals(suggestion) ? "no namespace" :
                                                 "namespace " + suggestion))
                                    .append(". ");
                            specificInformation = true;
                            break;
                        }
                    }
                }

                // check whether openContent wildcard would have rejected the event
                if (!specificInformation) {
                    // Explains why the open content wildcard, if there is one, rejected the
                    // element. Nothing is added when it gives no reason.
                    Wildcard wildcard = type.getOpenContentWildcard();
                    if (wildcard != null) {
                        string reason = wildcard.reasonForNonMatch(nodeName, true, getConfiguration(), type);
                        if (reason != null) {
                            message.append("It does not match the open content wildcard: ");
                            message.append(reason);
                        }
                    }
                }
                
            }
            // Generic fallback listing what the current state accepts: display names and
            // namespaces of element edges, plus the distinct wildcards on wildcard edges.
            if (!specificInformation) {
                ISet<string> suggestions = new HashSet<string>();
                StructuredQName lastSuggestion = null;
                ISet<string> namespaces = new HashSet<string>();
                string lastNS = null;

                foreach (Edge e in state.getEdges())
                {
                    if (e.getParticle() is ElementParticle)
                    {
                        // lastSuggestion and lastNS end up from the last element edge. They are
                        // used only when there is exactly one name or a single namespace, where
                        // any edge gives the same answer.
                        lastSuggestion = e.getParticle().getTargetComponentName();
                        suggestions.Add(((ElementParticle)e.getParticle()).getDisplayName());
                        lastNS = ((ElementParticle)e.getParticle()).getNamespaceURI();
                        namespaces.Add(lastNS);

                    }
                }

                ISet<Wildcard> anyCands = new HashSet<Wildcard>();
                foreach (Edge e in state.getEdges())
                {
                    if (e.getParticle() is ElementWildcard)
                    {
                        anyCands.Add(((ElementWildcard)e.getParticle()).getWildcard());
                    }
                }

                // No outgoing element or wildcard edges: with no child seen the type cannot have
                // valid content, otherwise the model is already full.
                if (suggestions.Count == 0 && anyCands.Count == 0) {
                    if (previousElement == -1) {
                        message.append("In fact, nothing is allowed: the type has no valid instances. ");
                    } else {
                        message.append("No further elements are allowed at this point. ");
                    }
                } else {
                    if (suggestions.Count != 0) {
                        if (suggestions.Count == 1) {
                            message.append("Expected ");
                            message.append(Err.wrap(lastSuggestion.getEQName(), Err.ELEMENT));
                            if (state.isFinalState()) {
                                message.append(" or nothing");
                            }
                            message.append(". ");
                        } else {
                            // With one namespace the namespace is named once and the prefixes are
                            // stripped from each listed name.
                            bool singleNamespace = namespaces.Count == 1;
                            message.append("The following elements would be valid here");
                            if (singleNamespace) {
                                message.append(", all in ");
                                message.append("".Equals(lastNS) ? "no namespace" : "namespace " + lastNS);
                            }
                            message.append(": ");
                            int n = 0;
                            foreach (string s in suggestions)
                            {
                                // At most ten names are listed. With 14 suggestions, ten names are
                                // written followed by ", and 4 others".
                                if (n >= 10) {
                                    message.append(", and " + (suggestions.Count-10) + " others");
                                    break;
                                }
                                if (n++ > 0) {
                                    message.append(", ");
                                }
                                if (singleNamespace) {
                                    int c = s.IndexOf(':');
                                    if (c < 0) {
                                        message.append(s);
                                    } else {
                                        message.append(s.Substring(c + 1));
                                    }
                                } else {
                                    message.append(s);
                                }
                            }
                            if (state.isFinalState()) {
                                message.append(" (or nothing)");
                            }
                            message.append(". ");
                        }
                    }

                    // At the end of an element, wildcards are offered as an alternative; for a
                    // rejected child, one wildcard explains its own non-match, while several get a
                    // single summary.
                    if (nodeName == null) {
                        if (anyCands.Count != 0) {
                            if (suggestions.Count != 0) {
                                message.append("Alternatively, an element that matches ");
                            } else {
                                message.append("Expected an element that matches ");
                            }
                            if (anyCands.Count == 1) {
                                message.append("the");
                            } else {
                                message.append("an");
                            }
                            message.append(" <xs:any> wildcard. ");
                        }
                    } else {
                        if (anyCands.Count == 1)
                        {
                            foreach (Wildcard w in anyCands)
                            {
                                message.append("There is an <xs:any> wildcard, but it does not match: ");
                                message.append(
                                        w.reasonForNonMatch(nodeName, true, getConfiguration(), type));
                            }
                        } else if (anyCands.Count > 1) {
                            message.append("There are several <xs:any> wildcards, but none of them match. ");
                        }
                    }
                }
            }

            return message.ToString();
        }

        /**
      * Recover after an invalid element know that it is invalid. Validate its children against
      * an anyType validator.
      * @param elemName the element name
      * @param attributes the attributes
      * @param namespaces the namespace declarations
      * @param locationId the location of the element in the source (for diagnostics)
      * @param properties other properties of the element
      * @throws XPathException if recovery fails
      */

        private void recover(NodeName elemName, AttributeMap attributes,
                           NamespaceMap namespaces, Location locationId, int properties)
        {

            // Cleared first so that a stale validator from an earlier sibling is never reused. The
            // type the content model would give this name in context is tried first, skipping
            // abstract complex types.
            childValidator = null;
            SchemaType approxType = type.getContextDeterminedTypeForElement(elemName.getStructuredQName());
            if (approxType != null && (!approxType.isComplexType() ||
                !((ComplexType)approxType).isAbstract())) {
                IList<ValidationFailure> errors = new List<ValidationFailure>(1);
                childValidator = ContentValidator.makeValidator(null, elemName.getStructuredQName(), locationId,
                                                                getValidationContext(), approxType, 8, getPipelineConfiguration(), nextReceiver,
                                                                errors);
                // Problems found while building the recovery validator are reported with false
                // rather than true.
                foreach (ValidationFailure failure in errors) {
                    reportValidationError(failure, false, locationId);
                }
            }
            // When no usable context type exists, the child and its descendants are passed through
            // under anyType.
            if (childValidator == null) {
                approxType = AnyType.getInstance();
                childValidator = new AnyTypeValidator(nextReceiver);
            }

            // Forwarded straight to the next receiver rather than through base.startElement.
            nextReceiver.startElement(elemName, approxType, attributes, namespaces, locationId, properties);
        }

        protected internal override ContentValidator getChildValidator()
        {
            return childValidator;
        }


        ////<summary>
        ////  Character data. Checks that character data is allowed at this point, and checks that the
        ////  data is of the right type.
        ////</summary>
        ////<param name="chars">   the data content of the node</param>
        ////<param name="locationId"> location of the node in the source</param>
        ////<param name="properties">Bit-significant properties of the node</param>
        ////<exception cref="Saxon.Hej.type.XPathException">if the character data is invalid</exception>

        public override void characters(UnicodeString chars, Location locationId, int properties)
        {
            // The nil check comes first, so text in a nilled element is checked there whatever the
            // content type.
            checkNoCharactersWhenNil(locationId);
            // Mixed content forwards all text, and buffers it only when endElement will need it
            // for a fixed or default value.
            if (mixed)
            {
                if (fixedValue != null || defaultValue != null) {
					if (buffer == null) {
						buffer = new UnicodeBuilder();
					}
					buffer.accept(chars);
				}
                nextReceiver.characters(chars, locationId, properties);
            }
            else if (Whitespace.isAllWhite(chars))
            {
                // Whitespace in element-only content is forwarded only when ignoreIgnorable is
                // false; otherwise it is dropped without error.
                if (!ignoreIgnorable)
                {
                    nextReceiver.characters(chars, locationId, properties);
                    return;
                }
                else
                {
                    // discard it
                }
            }
            else
            {
                // Non-whitespace text in element-only content is reported and not forwarded.
                // locallyInvalid is left unchanged, so later children are still checked.
                var err = new ValidationFailure(
                        "The content model for " + getContainingElementName() + " does not allow character content");
                err.setSchemaType(type);
                err.setConstraintReference(1, "cvc-complex-type", "2.3");
                reportValidationError(err, true, locationId);
            }
        }

        ////<summary>
        ////  End of element
        ////</summary>
        public override void endElement()
        {
            // A nilled element with a fixed value is an error, and the method forwards endElement
            // at once, skipping the default and final-state checks.
            if (fixedValue != null) {
                if (isNilled()) {
                    ValidationFailure err = new ValidationFailure(
                            "The " + getContainingElementName() + " has a fixed value so it must not be nil");
                    err.setConstraintReference(1, "cvc-elt", "3.2.2");
                    err.setSchemaType(type);
                    reportValidationError(err, true, getContainingElementLocationId());
                    nextReceiver.endElement();
                    return;
                }
                // With no buffered text, the fixed value is fed through characters as if it had
                // appeared in the source.
                if (buffer == null || buffer.isEmpty()) {
                    // this allows for the fact that there could be processing instructions or zero-length text nodes etc
                    characters(fixedValue, Loc.NONE, ReceiverOption.NONE);
                } else if (!buffer.toUnicodeString().Equals(fixedValue)) {
                    ValidationFailure err = new ValidationFailure(
                            "The content of " + getContainingElementName() +
                                " differs from the fixed value defined in the schema. Fixed value is " +
                                Err.wrap(fixedValue, Err.VALUE) +
                                ", actual value is " + Err.wrap(buffer.ToString(), Err.VALUE));
                    err.setSchemaType(type);
                    err.setConstraintReference(1, "cvc-elt", "5.2.2.2");
                    reportValidationError(err, true, getContainingElementLocationId());
                }
            }

            // The default value is supplied only if the element is not nilled, no child element
            // appeared and no text was buffered.
            if (defaultValue != null && !foundChildren && !isNilled()) {
                if (buffer == null || buffer.isEmpty()) {
                    // this allows for the fact that there could be processing instructions etc
                    characters(defaultValue, Loc.NONE, ReceiverOption.NONE);
                }
            }

            // Requires the automaton to be in a final state. The null name makes
            // supplyReasonForNonMatch report empty or incomplete content, and earlier local errors
            // or nilling suppress the check.
            if (!state.isFinalState() && !isNilled() && !locallyInvalid)
            {
                ValidationFailure err = new ValidationFailure(supplyReasonForNonMatch(null));

                err.setSchemaType(type);
                err.setConstraintReference(1, "cvc-complex-type", "2.4");
                reportValidationError(err, true, getContainingElementLocationId());
            }
            // The end event is forwarded whether or not an error was reported.
            nextReceiver.endElement();
        }


    }
}
