/*
 * Validates and converts list values. A value is whitespace-normalized and preprocessed, split
 * into tokens, and each token is checked and converted by the item type; the atomic values are
 * gathered into one sequence, and the list facets are then applied to that whole sequence. The
 * item type is read lazily through its reference. validateContent turns an unresolved reference
 * into a ValidationFailure, while getTypedValue lets the exception escape. At schema compile time,
 * validate runs the base checks first and then the rules on the item type.
 */
using System;
using System.Collections.Generic;
using Saxon.Hej.om;
using Saxon.Hej.regex;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Eej.config;

namespace Saxon.Eej.ee.schema
{
    /// <summary>
    /// A user-defined list type: a value is a sequence of tokens, separated by whitespace (or by
    /// the regular expression given as saxon:separator), each of which must be a valid instance
    /// of the item type. The facets of the list type (length, enumeration, pattern ...) apply to
    /// the list as a whole.
    /// </summary>
    public class UserListType : UserSimpleType, ListType
    {
        private TypeReference itemTypeReference;
        /// <summary>
        /// When null, tokens are split on whitespace; it is set directly or copied from a base list
        /// type by inheritSeparator.
        /// </summary>
        private RegularExpression tokenSeparator;

        public UserListType(EnterpriseConfiguration config)
        {
            setConfiguration(config);
        }

        public void setItemTypeReference(TypeReference reference)
        {
            itemTypeReference = reference;
        }

        public TypeReference getItemTypeReference()
        {
            return itemTypeReference;
        }

        /// <summary>The item type; fails if its reference cannot be resolved.</summary>
        public SimpleType getItemType()
        {
            return itemTypeReference == null ? null : (SimpleType)itemTypeReference.getTarget();
        }

        /// <summary>Use a regular expression instead of whitespace to separate the tokens.</summary>
        public void setTokenSeparator(RegularExpression separator)
        {
            tokenSeparator = separator;
        }

        /// <summary>Take the base list type's separator, unless this type has its own.</summary>
        public void inheritSeparator(UserListType baseType)
        {
            // A separator already set on this type wins, so a base separator fills in only when
            // none has been set.
            if (tokenSeparator == null)
            {
                tokenSeparator = baseType.tokenSeparator;
            }
        }

        public override bool isListType()
        {
            return true;
        }

        public override bool isBuiltInType()
        {
            return false;
        }

        /// <summary>A list of IDREF values (such as IDREFS) holds references to IDs.</summary>
        public override bool isIdRefType()
        {
            SimpleType item = getItemType();
            // With no item type reference, item is null and the answer is false.
            return item != null && item.isIdRefType();
        }

        public override bool isNamespaceSensitive()
        {
            SimpleType item = getItemType();
            return item != null && item.isNamespaceSensitive();
        }

        /// <summary>Split the (whitespace-normalized) value into its tokens.</summary>
        private IList<UnicodeString> tokenize(UnicodeString value)
        {
            var tokens = new List<UnicodeString>();
            // With a separator, its regular-expression tokenizer yields the tokens, and each
            // token's string value is kept.
            if (tokenSeparator != null)
            {
                AtomicIterator iter = tokenSeparator.tokenize(value);
                AtomicValue token;
                while ((token = iter.next()) != null)
                {
                    tokens.Add(token.getUnicodeStringValue());
                }
                return tokens;
            }
            // RemoveEmptyEntries drops empty pieces between, before or after separators, so "  1
            // 2 " gives ["1", "2"] and an all-space or empty value gives no tokens at all.
            foreach (string t in value.ToString().Split(new[] { ' ', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
            {
                tokens.Add(StringView.of(t));
            }
            return tokens;
        }

        public override ValidationFailure validateContent(UnicodeString value, NamespaceResolver nsResolver, ConversionRules rules)
        {
            SimpleType item;
            try
            {
                item = getItemType();
            }
            catch (MissingComponentException err)
            {
                return new ValidationFailure("Cannot validate against list type " + getDescription() +
                                             " because the schema is incomplete. " + err.Message);
            }
            // Tokens are taken from the normalized, preprocessed form, and that same form is what
            // the facets see.
            UnicodeString normalized = preprocess(applyWhitespaceNormalization(value));
            var typed = new List<AtomicValue>();
            int position = 0;
            foreach (UnicodeString token in tokenize(normalized))
            {
                // Positions count from 1, so a bad third token is reported as "Item 3".
                position++;
                ValidationFailure f = item.validateContent(token, nsResolver, rules);
                if (f != null)
                {
                    ValidationFailure failure = new ValidationFailure(
                        "Item " + position + " in the list " + Err.wrap(value, Err.VALUE) + " is not valid for type " +
                        getDescription() + ": " + f.getMessage());
                    failure.setSchemaType(this);
                    return failure;
                }
                // Every atomic value the item type produces for a token is appended in token
                // order, so the list's typed value is the concatenation of its items' typed
                // values.
                foreach (AtomicValue av in item.getTypedValue(token, nsResolver, rules))
                {
                    typed.Add(av);
                }
            }
            // Facets get both the typed sequence and the normalized lexical form, so a facet on
            // the list as a whole can work from either.
            return checkAgainstFacets(new AtomicArray(typed), normalized, getExtendedFacetList(), rules);
        }

        public override AtomicSequence getTypedValue(UnicodeString value, NamespaceResolver resolver, ConversionRules rules)
        {
            // Tokens are converted without being validated first, and a MissingComponentException
            // from an unresolved reference is not caught here.
            SimpleType item = getItemType();
            UnicodeString normalized = preprocess(applyWhitespaceNormalization(value));
            var typed = new List<AtomicValue>();
            foreach (UnicodeString token in tokenize(normalized))
            {
                foreach (AtomicValue av in item.getTypedValue(token, resolver, rules))
                {
                    typed.Add(av);
                }
            }
            return new AtomicArray(typed);
        }

        /// <summary>
        /// Besides the checks of every simple type, the item type must be a simple type that is
        /// not itself a list (nor a union containing a list).
        /// </summary>
        public override bool validate(SchemaCompiler compiler)
        {
            if (!isValidationNeeded())
            {
                return true;
            }
            // If the checks shared by all simple types fail, the item type is not examined.
            if (!base.validate(compiler))
            {
                return false;
            }
            SimpleType item;
            try
            {
                item = getItemType();
            }
            catch (MissingComponentException err)
            {
                // An unresolved item type is reported as a compile error, and the type is marked
                // INVALID so it is not treated as usable.
                compiler.error("The item type of list type " + getDescription() + " cannot be resolved: " + err.Message, this);
                setValidationStatus(SchemaValidationStatus.INVALID);
                return false;
            }
            if (item is UserSimpleType userItem)
            {
                // A user-defined item type is validated in turn, so its own errors are reported
                // too; the list's result depends only on the checks here.
                userItem.validate(compiler);
            }
            // A list of xs:integer passes, while a list whose item type is a list, or a union with
            // a list member, is rejected.
            if (item != null && (item.isListType() || item is UserUnionType union && union.containsListType()))
            {
                compiler.error("The item type of list type " + getDescription() + " must not itself be a list type, nor a union containing one", this);
                setValidationStatus(SchemaValidationStatus.INVALID);
                return false;
            }
            return true;
        }

        protected internal override void serializeVariety(SchemaModelSerializer serializer)
        {
            serializer.emitAttribute("variety", "list");
            // Writing itemType resolves the item type reference to obtain the link.
            serializer.emitAttribute("itemType", serializer.getTypeLink(getItemType()));
        }

        public override string ToString()
        {
            if (isAnonymousType())
            {
                // Only the referenced name is read, so ToString never resolves the reference: an
                // anonymous list of xs:integer shows as "list(xs:integer)", and one without a
                // reference or name shows as "list(?)".
                string item = itemTypeReference == null || itemTypeReference.getTargetComponentName() == null
                    ? "?" : itemTypeReference.getTargetComponentName().getDisplayName();
                return "list(" + item + ")";
            }
            return getDisplayName();
        }
    }
}
