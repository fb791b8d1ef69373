using System;
using System.Collections.Generic;
using Saxon.Ejava.util;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Eej;
using Saxon.Eej.ee.schema;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.ee.validate
{


    /// <summary>
    /// This class performs checking of ENTITIES-valued types, that is, types whose value is a reference
    /// to an unparsed external entity. It handles both the xs:ENTITY type and the xs:ENTITIES type, and
    /// types derived from them. Each referenced name must have been declared as an unparsed entity
    /// of the document.
    /// </summary>
    public class EntityValidator : ValidatingFilter
    {

        /// <summary>
        /// For a single xs:ENTITY value, surrounding whitespace is trimmed before the name is
        /// looked up.
        /// </summary>
        private static readonly EntityChecker SimpleEntityChecker = (validator, value, locationId) => {
            string entityName = Whitespace.trim(value).ToString();
            validator.processEntityRef(entityName, locationId);
        };

        private static readonly EntityChecker EntityListChecker = (validator, value, locationId) => {
            // Names in an xs:ENTITIES list are split on XML whitespace; empty tokens are dropped,
            // so an empty list checks nothing.
            StringTokenizer tok = new StringTokenizer(value.ToString(), " \t\n\r", false);
            while (tok.hasMoreTokens())
            {
                string entityName = tok.nextToken();
                validator.processEntityRef(entityName, locationId);
            }
        };

        private static readonly EntityChecker NonEntityChecker = (validator, value, locationId) => {};


        // Set of all unparsed entity names that exist
        private readonly ISet<string> declaredEntities = new HashSet<string>(10);

        // Checker for the schema type of the current element, or null if no checking is needed
        private EntityChecker currentElementChecker = null;

        // Buffer to hold the element content, so that validation can be deferred until the end of the element
        private UnicodeBuilder buffer = new UnicodeBuilder();

        // Location ID of the last character event in the buffer
        private Saxon.Hej.s9api.Location textLocationId = Loc.NONE;

        // Map from a type to the checker allocated to handle that type
        private readonly IDictionary<SchemaType, EntityChecker> checkerMap = new Dictionary<SchemaType, EntityChecker>(10);
        public EntityValidator(Receiver next) : base(next)
        {
        }

        /// <summary>
        /// Receive notification of unparsed entity declarations that form part of the document
        /// prolog.
        /// </summary>
        /// <param name="name">The name of the unparsed entity.</param>
        /// <param name="uri">The latest URI derived for this entity after removing
        /// a fragment identifier if any</param>
        /// <param name="publicId">The public identifier of the unparsed entity.</param>
        public override void setUnparsedEntity(string name, string uri, string publicId)
        {
            // Remembers the name of the entity for validation of any entity references
            declaredEntities.Add(name);
        }

        /// <summary>
        /// Notify the start of an element
        /// </summary>
        /// <param name="elemName">the name of the element node</param>
        /// <param name="type">the type annotation of the element node</param>
        /// <param name="attributes">the attributes of the element node</param>
        /// <param name="namespaces">all in-scope namespaces for the element</param>
        /// <param name="location">the location of the element node</param>
        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Saxon.Hej.s9api.Location location, int properties)
        {
            // Checkers are cached per type annotation, so each type is examined only once.
            currentElementChecker = MapUtils.Get(checkerMap, type);
            if (currentElementChecker == null)
            {
                currentElementChecker = allocateChecker(type);
                MapUtils.Put(checkerMap, type, currentElementChecker);
            }
            // A null current checker means "no buffering", so text of non-entity elements is never
            // gathered.
            if (currentElementChecker == NonEntityChecker)
            {
                // no action needed
                currentElementChecker = null;
            }

            foreach (AttributeInfo att in attributes)
            {
                SimpleType ann = att.getType();
                EntityChecker attributeChecker = MapUtils.Get(checkerMap, ann);
                if (attributeChecker == null)
                {
                    attributeChecker = allocateChecker(ann);
                    MapUtils.Put(checkerMap, ann, attributeChecker);
                }
                // Attribute values are checked straight away, since they are complete when
                // startElement arrives.
                attributeChecker(this, StringView.of(att.getValue()).tidy(), att.getLocation());
            }
            nextReceiver.startElement(elemName, type, attributes, namespaces, location, properties);
        }

        /// <summary>
        /// Character data. We have to buffer them until the end of the element.
        /// </summary>
        /// <param name="chars">The character content</param>
        /// <param name="locationId">the location of the node in the source</param>
        /// <param name="properties">Bit-significant properties of the text node. The definitions of the bits are in class
        /// <see cref="ReceiverOption"/></param>
        public override void characters(UnicodeString chars, Saxon.Hej.s9api.Location locationId, int properties)
        {
            if (currentElementChecker != null)
            {
                buffer.accept(chars);
            }
            nextReceiver.characters(chars, locationId, properties);

            // After we have processed all the character content in an element, we can
            // report it. Because we don't know exactly where the start and end tags are,
            // we can't use their locations except at a pretty coarse level of granularity.
            // Instead we use the location of the last character in the element as the
            // location of the element itself.
            textLocationId = locationId.saveLocation();
        }

        /// <summary>
        /// End of element
        /// </summary>
        public override void endElement()
        {
            if (currentElementChecker != null)
            {
                currentElementChecker(this, buffer.toUnicodeString(), textLocationId);
            }
            // Cleared even when nothing was buffered, so no text from one element carries over to
            // the next.
            buffer.clear();
            // Reset here, so a parent's text after a child element is no longer buffered or
            // checked; mixed content is checked only up to its first child end tag.
            currentElementChecker = null;
            nextReceiver.endElement();
        }

        private delegate void EntityChecker(EntityValidator validator, UnicodeString value, Saxon.Hej.s9api.Location locationId);


        /// <summary>
        /// Construct a checker to handle a schema type annotation. It simply records in a table the
        /// actions that need performing when a node with that annotation is validated.
        /// </summary>
        /// <param name="type">the schema type annotation</param>
        /// <returns>a checker to handle that annotation</returns>
        private EntityChecker allocateChecker(SchemaType type)
        {
            int fingerprint = type.getFingerprint();
            switch (fingerprint)
            {
                case StandardNames.XS_ENTITY:
                    return SimpleEntityChecker;
                case StandardNames.XS_ENTITIES:
                    return EntityListChecker;
            }
            // Built-in types (fingerprint below 1023) other than ENTITY and ENTITIES cannot derive
            // from ENTITY, so they need no check.
            if (fingerprint < 1023)
            {
                // Quick path for built-ins
                return NonEntityChecker;
            }

            TypeHierarchy th = getConfiguration().getTypeHierarchy();
            if (type.isComplexType())
            {
                return NonEntityChecker;
            }
            SimpleType st = (SimpleType)type;
            if (type.isAtomicType())
            {
                return th.isSubType((AtomicType)type, BuiltInAtomicType.ENTITY) ? SimpleEntityChecker : NonEntityChecker;
            }
            // A list whose item type derives from ENTITY is checked name by name, like
            // xs:ENTITIES.
            if (st.isListType())
            {
                return isEntityType(st, th) ? EntityListChecker : NonEntityChecker;
            }
            else
            {
                // For a union with an entity member type, the value is typed and only the atoms
                // that resolve to an entity type are checked.
                return isEntityType(st, th) ? getUnionChecker(st) : NonEntityChecker;
            }
        }

        private static bool isEntityType(SimpleType type, TypeHierarchy th)
        {
            if (type.isAtomicType())
            {
                return th.isSubType((AtomicType)type, BuiltInAtomicType.ENTITY);
            }
            if (type.isListType())
            {
                // the parser prevents unions of lists, so no need to recurse
                return isEntityType(((ListType)type).getItemType(), th);
            }
            if (type.isUnionType())
            {
                foreach (TypeReference mt in ((UserUnionType)type).getMemberTypeReferences())
                {
                    if (isEntityType((SimpleType)mt.getTarget(), th))
                    {
                        return true;
                    }
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Ask whether this Receiver requires type annotations. If the type annotations
        /// are present but not required, the validator should do its own validation;
        /// if the type annotations are absent, the Receiver should skip validation.
        /// </summary>
        /// <returns>true if type information is needed; false if it can be ignored</returns>
        public override bool usesTypeAnnotations()
        {
            return true;
        }

        /// <summary>
        /// Only undeclared names are reported; names that were declared more than once are
        /// accepted.
        /// </summary>
        private void processEntityRef(string eref, Saxon.Hej.s9api.Location locationId)
        {
            if (!declaredEntities.Contains(eref))
            {
                ValidationFailure err = new ValidationFailure(
                    "Value '" + eref + "' is not declared in the DTD as an unparsed entity name");
                err.setConstraintReference(1, "cvc-simple-type", "3");
                reportValidationError(err, false, locationId);
            }
        }

        private EntityChecker getUnionChecker(SimpleType type)
        {
            return new EntityChecker((validator, value, locationId) => {
                Configuration config = getConfiguration();
                TypeHierarchy th = config.getTypeHierarchy();
                // No namespace context is available at this point, so a dummy resolver is used to
                // type the value.
                SequenceIterator iter = type.getTypedValue(value, DummyNamespaceResolver.getInstance(),
                        config.getConversionRules()).iterate();
                AtomicValue val;
                while ((val = (AtomicValue)iter.next()) != null)
                {
                    if (isEntityType(val.getItemType(), th))
                    {
                        validator.processEntityRef(val.getStringValue(), locationId);
                    }
                }
            });
        }
    }
}
