/*
 * Represents one XSD identity constraint as a compiled schema component: a qualified name, a
 * selector expression and an ordered list of field expressions, with each subclass supplying its
 * category string. validate checks the name, the selector and the field count. typeCheck then
 * compiles the selector against the declaring element's content type. Only when the selector
 * yields a node test with a specific content type does it compile each field, warn about
 * cardinality and type problems, and record the field's built-in base type. serialize writes the
 * constraint, its selector and its fields, emitting a field's type only once one has been
 * recorded. getComponentAsFunction exposes named properties through a one-argument function.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Saxon.Eej.config;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.s9api;
using Saxon.Hej.s9api.streams;
using Saxon.Hej.str;
using Saxon.Hej.sxpath;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Ejava.lang;
using Saxon.Ejava.util.function;

namespace Saxon.Eej.ee.schema
{
    /// <summary>
    /// Schema component corresponding to an XSD identity constraint (key, keyref, unique)
    /// </summary>

    public abstract class IdentityConstraint : SchemaStructure,
            UserSchemaComponent, SerializableSchemaComponent
    {
        /// <summary>
        /// validate rejects a constraint whose selector is still null; typeCheck, serialize and the
        /// "selector" property all dereference it.
        /// </summary>
        private IdentitySelector selector;
        /// <summary>
        /// Kept in document order; addField drops nulls, so every element is non-null, and validate
        /// requires at least one.
        /// </summary>
        private IList<IdentityField> fields;
        /// <summary>
        /// Supplies both the local name and the namespace, so getName and getTargetNamespace fail
        /// until setConstraintName has been called.
        /// </summary>
        private StructuredQName constraintName;
        private bool ordered = false;

        /// <summary>
        /// Three is only an initial capacity; the list grows as fields are added.
        /// </summary>
        protected internal IdentityConstraint()
        {
            fields = new List<IdentityField>(3);
        }

        /// <summary>
        /// A null field is silently skipped, so if every field came in null, validate later reports
        /// the missing-field error.
        /// </summary>
        public void addField(IdentityField field)
        {
            if (field != null)
            {
                fields.Add(field);
            }
        }

        public IList<IdentityField> getFields()
        {
            return fields;
        }

        public string getName()
        {
            return constraintName.getLocalPart();
        }

        public string getTargetNamespace()
        {
            return constraintName.getURI();
        }

        public abstract string getConstraintCategory();

        public IdentitySelector getSelector()
        {
            return selector;
        }

        public void setSelector(IdentitySelector selector)
        {
            this.selector = selector;
        }

        public void setConstraintName(StructuredQName nc)
        {
            constraintName = nc;
        }

        public StructuredQName getConstraintName()
        {
            return constraintName;
        }


        public void setOrdered(bool ordered)
        {
            this.ordered = ordered;
        }

        public bool isOrdered()
        {
            return ordered;
        }


        /// <summary>
        /// Nothing needs resolving at this level, so fixup just marks the component validated;
        /// KeyRef overrides this to resolve its target first.
        /// </summary>
        public override bool fixup(SchemaCompiler compiler)
        {
            setFixupStatus(SchemaValidationStatus.VALIDATED);
            return true;
        }

        /// <summary>
        /// The checks stop at the first failure, so only one error is reported per call: a
        /// constraint with a bad name and no selector reports just the name error, then returns
        /// false.
        /// </summary>
        public override bool validate(SchemaCompiler compiler)
        {
            String error = null;
            if (!Saxon.Hej.om.NameChecker.isValidNCName(StringTool.codePoints(getName())))
            {
                error = "The name of an IdentityConstraint must be an NCName.";
            }
            else if (selector == null)
            {
                error = "Selector for IdentityConstraint cannot be null.";
            }
            else if (fields.Count < 1)
            {
                error = "There must be at least one field in an identity constraint.";
            }
            if (error != null)
            {
                compiler.error(error, this);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Must run after validate has succeeded, since it dereferences the selector without a null
        /// check and overwrites the selector and field expressions with their type-checked forms.
        /// </summary>
        public void typeCheck(SchemaCompiler compiler, SchemaType contextType)
        {
            EnterpriseConfiguration config = compiler.getConfiguration();
            IndependentContext env = new IndependentContext(config);
            // Warnings raised while compiling the XPath expressions are reported against this
            // constraint.
            env.setWarningHandler((message, loc) => compiler.warning(message, this));
            // Indicate that the env is schema-aware, so as not to put out an irrelevant
            // warning if the XPath expression calls schema-aware functions
            env.setSchemaAware(true);
            // Do the type-checking of the xpath expressions at compile-time
            ExpressionVisitor visitor = ExpressionVisitor.make(env);
            // The selector is evaluated with the declaring element as context, so the context item
            // type is an element whose content type is contextType.
            ItemType ct = new ContentTypeTest(Saxon.Hej.type.Type.ELEMENT, contextType, config, false);
            ContextItemStaticInfo contextInfo = config.makeContextItemStaticInfo(ct, true);
            selector.setSelectExpression(
                    selector.getSelectExpression().typeCheck(visitor, contextInfo));
            // This is the item type of the selector after type-checking; it decides whether the
            // fields can be analysed at all.
            ItemType st = selector.getSelectExpression().getItemType();
            ContextItemStaticInfo info2;
            // When the selector's type is not a node test, or its content type is xs:anyType,
            // nothing is known about the selected nodes. The fields are then left unchecked here,
            // and none of them gets a built-in base type.
            if (st is NodeTest && ((NodeTest) st).getContentType() != AnyType.getInstance())
            {
                // Each field is evaluated with a node chosen by the selector as its context, so
                // the selector's item type becomes the fields' context type.
                info2 = config.makeContextItemStaticInfo(st, false);
                foreach (IdentityField field in fields)
                {
                    field.setSelectExpression(
                            field.getSelectExpression().typeCheck(visitor, info2));
                    // getCardinality simplifies, type-checks and optimizes the field again and
                    // stores the result on the field before reporting its cardinality.
                    int card = field.getCardinality(visitor, info2);
                    // A field that may select several nodes always draws a warning. A field that
                    // may select none draws one only for a Key, because only key constraints
                    // require every field to be present.
                    if (Cardinality.allowsMany(card))
                    {
                        compiler.warning("The field expression (" + field.getXPath() +
                                          ") may select multiple nodes, which would make the instance document invalid", field);
                    }
                    else if (this is Key && Cardinality.allowsZero(card))
                    {
                        compiler.warning("The field expression (" + field.getXPath() +
                                        ") may select no nodes, which would make the instance document invalid", field);
                    }
                    // The field's item type is cast to NodeTest, so a field expression whose type
                    // is not a node test fails here.
                    NodeTest nodeTest = (NodeTest)field.getSelectExpression().getItemType();
                    AtomicType fieldType = (AtomicType)nodeTest.getAtomizedItemType();
                    // Reported only as a warning; the loop goes on and skips recording a base type
                    // for this field because fieldType is null.
                    if (fieldType == null)
                    {
                        compiler.warning("The node selected by the field expression cannot be atomized", field);
                    }
                    SchemaType fieldContentType = nodeTest.getContentType();
                    // xs:anyType is skipped because nothing is known about it. For example, an
                    // element with element-only complex content fails both tests and triggers the
                    // warning, while one with simple content passes.
                    if (fieldContentType != AnyType.getInstance() && !fieldContentType.isSimpleType())
                    {
                        if (!fieldContentType.isComplexType() || !((ComplexType)fieldContentType).isSimpleContent())
                        {
                            compiler.warning("The node selected by the field expression must have a simple type, or a " +
                                "complex type with simple content", field);
                        }
                    }
                    // The list flag is stored with the base type so that serialize can mark
                    // list-valued fields with a trailing "*".
                    bool list = fieldContentType.isSimpleType() && ((SimpleType)fieldContentType).isListType();
                    // The base type is recorded only when the atomized type is known and atomic
                    // and the content type is not xs:anyAtomicType; otherwise the field's base
                    // type stays as it was.
                    if (fieldType != null && ((ItemType)fieldType).isAtomicType() && fieldContentType != BuiltInAtomicType.ANY_ATOMIC)
                    {
                        field.setBuiltInBaseType((BuiltInAtomicType)fieldType.getBuiltInBaseType(), list);
                    }
                }
            }
        }

        /**
        * Test whether this constraint is the same as another constraint
        *
        * @param other the other constraint
        * @return true if this is equivalent to the other constraint
        */

        public bool isSameDeclaration(IdentityConstraint other)
        {
            // Two distinct objects count as the same declaration when they share the constraint
            // name and hasSameLocation holds for them.
            return this == other ||
                    (getConstraintName().Equals(other.getConstraintName()) && hasSameLocation(other));
        }

        /**
       * Prepare for use at run-time
       *
       * @param compiler the schema compiler
       * @throws SchemaException if the schema cannot be prepared
       */
        public override void elaborate(SchemaCompiler compiler)
        {
        }

        /**
        * Serialize this component
        */

        public void serialize(SchemaModelSerializer serializer)
        {
            serializer.setIsSerialized(this);
            // The element is named after the subclass's category, for example "key" for Key and
            // "keyref" for KeyRef.
            String elementName = getConstraintCategory();
            serializer.startElement(elementName);
            serializer.emitAttribute("id", serializer.getId(this, false));
            serializer.emitAttribute("name", getName());
            if (getTargetNamespace() != null)
            {
                serializer.emitAttribute("targetNamespace", getTargetNamespace());
            }
            if (this is KeyRef)
            {
                // A keyref's key attribute holds the serializer id of the constraint it
                // references; getTarget throws if the KeyRef has not been resolved.
                IdentityConstraint target = (IdentityConstraint)((KeyRef)this).getTarget();
                serializer.emitAttribute("key", serializer.getId(target, false));
            }
            serializer.startElement("selector");
            serializer.emitNamespaceContext(selector.getNamespaceContext());
            serializer.emitAttribute("xpath", selector.getXPath());
            serializer.emitAttribute("defaultNamespace", selector.getXPathDefaultNamespace());
            serializer.endElement();
            // Fields are written in list order, each with its own namespace context and default
            // namespace, so its XPath can be read back unchanged.
            foreach (IdentityField field in fields)
            {
                serializer.startElement("field");
                serializer.emitNamespaceContext(field.getNamespaceContext());
                serializer.emitAttribute("xpath", field.getXPath());
                serializer.emitAttribute("defaultNamespace", field.getXPathDefaultNamespace());
                BuiltInAtomicType t = field.getBuiltInBaseType();
                if (t != null)
                {
                    // For a list-valued field the type name is followed by "*"; a field with no
                    // recorded base type gets no type attribute.
                    serializer.emitAttribute("type", "#" + t.getName() + (field.isListValued() ? "*" : ""));
                }
                serializer.endElement();
            }
            serializer.endElement();
        }

        public override Function getComponentAsFunction()
        {
            // Captured for the "implementation" property, which wraps the constraint object
            // itself.
            IdentityConstraint thisConstraint = this;
            // The function's single argument names a property and only its first item is read; any
            // unrecognised name yields the empty sequence.
            CallableDelegate cf = new CallableDelegate((context, arguments) => {
                String p = arguments[0].head().getStringValue();
                switch (p)
                {
                    case "class":
                        return StringValue.bmp("Identity-Constraint Definition");

                    case "implementation":
                        return new ObjectValue<IdentityConstraint>(thisConstraint);

                    case "name":
                        // The name is typed as xs:NCName, the form validate insists on.
                        return new StringValue(getName(), BuiltInAtomicType.NCNAME);

                    case "target namespace":
                        return new AnyURIValue(getTargetNamespace());

                    case "identity-constraint category":
                        return new StringValue(getConstraintCategory());

                    case "selector":
                        IdentitySelector selector = getSelector();
                        // The selector and each field are reported as property records built from
                        // the XPath text, its namespace context and the schema document URI.
                        return makeXPathExpressionPropertyRecord(selector.getXPath(), selector.getNamespaceContext(),
                                selector.getSchemaDocumentURI());

                    case "fields":
                        IList<Item> fileds = new List<Item>();
                        foreach (IdentityField ixpe in getFields())
                        {
                            fileds.Add(makeXPathExpressionPropertyRecord(ixpe.getXPath(), ixpe.getNamespaceContext(),
                                    ixpe.getSchemaDocumentURI()));
                        }
                        // The records keep field order, so position n corresponds to the nth
                        // field.
                        return SequenceExtent.makeSequenceExtent(fileds);

                    case "referenced key":
                        // For a KeyRef this returns the referenced constraint's own property
                        // function, which requires the reference to be resolved; other categories
                        // yield the empty sequence.
                        if (this is KeyRef) {
                            return ((KeyRef)this).getTarget().getComponentAsFunction();
                        } else {
                            return EmptySequence.getInstance();
                        }

                    default:
                        return EmptySequence.getInstance();
                }
            });
            // Arity 1 matches the single property-name argument read by the callable.
            return new CallableFunction(1, cf, SpecificFunctionType.COMPONENT_FUNCTION_TYPE);
        }
    }
}
