/*
 * Implements a user-defined union simple type from a schema, whose member types are held as
 * references that are resolved to their target types when needed. Lexical values are validated or
 * converted by trying the members in declaration order, and the first member that accepts the
 * value wins. When the base type is itself a user union, the result must also satisfy this type's
 * facets. During schema compilation, validate() drives a status state machine and calls
 * lookForCycles(), which resolves and fixes up the member references. elaborate() then elaborates
 * the members before the type itself. Many queries catch MissingComponentException for unresolved
 * members, and each chooses its own fallback: false, true, a general type or an error.
 */
using System.Collections.Generic;
using Saxon.Eej.config;
using Saxon.Eej.ee.schema.sdoc;
using Saxon.Ejava.lang;
using Saxon.Ejava.util;
using Saxon.Hej.expr;
using Saxon.Hej.expr.sort;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.util;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.schema
{
    /// <summary>
    /// Union variety of a user simple type. It reports itself as a union and as non-atomic, but
    /// also acts as a PlainType item type, so atomic items can be matched against it.
    /// </summary>
    public class UserUnionType : UserSimpleType, PlainType, UnionType
    {
        /// <summary>
        /// Reports the atomic genre even though isAtomicType() returns false, because every value
        /// of the union is an atomic item (matches() accepts only AtomicValue items).
        /// </summary>
        public Genre getGenre()
        {
            return Genre.ATOMIC;
        }
        public override StructuredQName getStructuredQName()
        {
            return this.getTypeName();
        }

        /// <summary>
        /// Member references in declaration order. The order matters because validation and
        /// conversion pick the first member that accepts a value. This field may be null after
        /// setMemberTypeReferences(null); getMemberTypeReferences() then fills it from the base
        /// union.
        /// </summary>
        private IList<TypeReference> memberTypeReferences;
        /// <summary>
        /// Tri-state cache for isPlainType(): -1 means not yet computed, 0 means not plain, 1 means
        /// plain. It is left at -1 when a member cannot be resolved, so the check runs again on the
        /// next call.
        /// </summary>
        private int isPlainUnion = -1;

        public UserUnionType(EnterpriseConfiguration config)
        {
            this.setConfiguration(config);
            memberTypeReferences = new List<TypeReference>(3);
        }

        /// <summary>
        /// Stores the caller's list object as given, so later changes made through either reference
        /// affect the same list. Passing null makes the next getMemberTypeReferences() inherit the
        /// base union's members.
        /// </summary>
        public void setMemberTypeReferences(IList<TypeReference> members)
        {
            this.memberTypeReferences = members;
        }

        public void addMemberTypeReference(TypeReference member)
        {
            // The list can only be null here after setMemberTypeReferences(null), because the
            // constructor always creates one.
            if (memberTypeReferences == null)
            {
                memberTypeReferences = new List<TypeReference>(5);
            }
            memberTypeReferences.Add(member);
        }

        /// <summary>
        /// Lazily supplies the member list. A restricted union with no members of its own takes the
        /// base union's list object itself, so adding a member through either type afterwards
        /// changes both. A non-union base yields an empty list.
        /// </summary>
        public IList<TypeReference> getMemberTypeReferences()
        {
            if (memberTypeReferences == null)
            {
                if (getBaseType() is UserUnionType)
                {
                    memberTypeReferences = ((UserUnionType) getBaseType()).getMemberTypeReferences();
                }
                else
                {
                    memberTypeReferences = new List<TypeReference>();
                }
            }
            return memberTypeReferences;
        }

        public override bool isAtomicType()
        {
            return false;
        }

        /// <summary>
        /// Depth-first search through the members, descending into nested unions. It returns true
        /// as soon as a direct or nested member is a list type.
        /// </summary>
        public bool containsListType()
        {
            foreach (TypeReference tref in getMemberTypeReferences())
            {
                var mtype = (SimpleType)tref.getTarget();
                if (mtype.isListType())
                {
                    return true;
                }
                if (mtype.isUnionType())
                {
                    if (((UserUnionType)mtype).containsListType())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public bool isPlainType()
        {
            // A union derived by restriction from another union is never plain. Otherwise the
            // union is plain only if every member is a plain item type, so an empty member list
            // counts as plain.
            if (isPlainUnion == -1)
            {
                if (((SimpleType)getBaseType()).isUnionType())
                {
                    isPlainUnion = 0;
                    return false;
                }
                else
                {
                    foreach (TypeReference tref in getMemberTypeReferences())
                    {
                        try
                        {
                            var mtype = (SimpleType)tref.getTarget();
                            if (mtype is ItemType && ((ItemType)mtype).isPlainType())
                            {
                                continue;
                            }
                            else
                            {
                                isPlainUnion = 0;
                                return false;
                            }
                        }
                        catch (MissingComponentException)
                        {
                            // An unresolved member gives false without caching, so the answer can
                            // change once the schema is complete.
                            return false;
                        }
                    }
                    isPlainUnion = 1;
                    return true;
                }
            }
            else
            {
                return isPlainUnion == 1;
            }
           
        }

        /// <summary>
        /// Chooses the static result type of a cast to this union. A plain union yields at most one
        /// value of this type. A list member can yield many atomic values. A missing component also
        /// falls back to any atomic sequence.
        /// </summary>
        public SequenceType getResultTypeOfCast()
        {
            try
            {
                if (isPlainType())
                {
                    return SequenceType.makeSequenceType(this, StaticProperty.ALLOWS_ZERO_OR_ONE);
                }
                else if (containsListType())
                {
                    return SequenceType.ATOMIC_SEQUENCE;
                }
                else
                {
                    // Reaching here means the type is not plain and has no list member. A union
                    // base type is asked for its result; otherwise at most one atomic value results.
                    if (getBaseType() is UserUnionType)
                    {
                        // Repeats the same decision on the base union, walking up the restriction
                        // chain until a union answers with one of the other cases.
                        return ((UserUnionType)getBaseType()).getResultTypeOfCast();
                    }
                    return SequenceType.makeSequenceType(BuiltInAtomicType.ANY_ATOMIC, StaticProperty.ALLOWS_ZERO_OR_ONE);
                }
            }
            catch (MissingComponentException)
            {
                return SequenceType.ATOMIC_SEQUENCE;
            }
        }

        /// <summary>
        /// True if any direct member is an ID type. A nested union member answers through this same
        /// override, so the search reaches nested members too.
        /// </summary>
        public override bool isIdType()
        {
            foreach (TypeReference tref in getMemberTypeReferences())
            {
                var mtype = (SimpleType)tref.getTarget();
                if (mtype.isIdType())
                {
                    return true;
                }
            }
            return false;
        }

        public override bool isIdRefType()
        {
            foreach (TypeReference tref in getMemberTypeReferences())
            {
                var mtype = (SimpleType)tref.getTarget();
                if (mtype.isIdRefType())
                {
                    return true;
                }
            }
            return false;
        }

        public override bool isBuiltInType()
        {
            return false;
        }

        public override bool isListType()
        {
            return false;
        }

        public override bool isUnionType()
        {
            return true;
        }

        public UType getUType()
        {
            // Starts from the empty UType and ORs in each member's UType, so an empty member list
            // gives VOID. Example: members xs:integer and xs:string produce the union of those two
            // UTypes.
            UType u = UType.VOID;
            foreach (TypeReference tref in getMemberTypeReferences())
            {
                try
                {
                    var mtype = (SimpleType)tref.getTarget();
                    if (mtype is PlainType)
                    {
                        u = u.union(((PlainType)mtype).getUType());
                    }
                    else
                    {
                        // A non-plain member, or an unresolved one, makes the whole computation
                        // fail with an exception rather than return a partial UType.
                        throw new UnsupportedOperationException("Union type is not a plain type");
                    }
                }
                catch (MissingComponentException missing)
                {
                    throw new UnsupportedOperationException("Union type is not a plain type. " + missing.Message);
                }
            }
            return u;
        }

        public string getBasicAlphaCode()
        {
            return "A";
        }

        public override bool isNamespaceSensitive()
        {
            try
            {
                foreach (TypeReference tref in getMemberTypeReferences())
                {
                    var mtype = (SimpleType)tref.getTarget();
                    if (mtype.isNamespaceSensitive())
                    {
                        return true;
                    }
                }
            }
            catch (MissingComponentException)
            {
                // An unresolved member is treated as namespace-sensitive, so callers keep the
                // namespace context instead of dropping it.
                return true;
            }
            return false;
            
        }

        public override bool validate(SchemaCompiler compiler)
        {
            var ok = true;
            // VALIDATED and INVALID both return true at once, so an invalid type is not reported
            // twice. Finding VALIDATING on entry means validation has come back to this type
            // through its own definition, which is a cycle.
            switch (getValidationStatus())
            {
                case SchemaValidationStatus.VALIDATED:
                case SchemaValidationStatus.INVALID:
                    return true;
                case SchemaValidationStatus.VALIDATING:
                    compiler.error("The definition of the union type " + getDescription() + " is circular", this);
                    return false;
                default:
                    ok = base.validate(compiler);
                    // The VALIDATING mark must be set before the member checks, so that any
                    // re-entry during the checks is caught by the case above.
                    setValidationStatus(SchemaValidationStatus.VALIDATING);

                    // checks on the member types
                    getMemberTypeReferences();
                    // The preceding call fills an inherited member list from a union base before
                    // the walk. The cycle search starts with an empty path and reports a cycle
                    // through compiler.error before throwing SchemaException.
                    lookForCycles(new Stack<SchemaComponent>(), compiler);

                    // ok reflects only base.validate(), because a cycle leaves this method through
                    // the exception instead of returning.
                    setValidationStatus(ok ? SchemaValidationStatus.VALIDATED : SchemaValidationStatus.INVALID);
                    return ok;
            }
        }

        public override void elaborate(SchemaCompiler compiler)
        {
            // Elaborate all the member types
            foreach (TypeReference tref in getMemberTypeReferences())
            {
                // Members are elaborated before base.elaborate(), so this type's own elaboration
                // sees elaborated members. Built-in members are skipped.
                var mtype = (SimpleType)tref.getTarget();
                if (mtype is UserSimpleType)
                {
                    ((UserSimpleType)mtype).elaborate(compiler);
                }
            }
            base.elaborate(compiler);
        }

        /// <summary>
        /// Look for cycles in a union type definition (including nested unions and list types)
        /// </summary>
        /// <param name="references">the stack of component references</param>
        /// <param name="compiler">the schema compiler</param>
        /// <exception cref="SchemaException"></exception>
        public override void lookForCycles(Stack<SchemaComponent> references, SchemaCompiler compiler)
        {
            // The stack holds the unions on the current path of the search. Meeting this type
            // again on that path means a circular definition.
            foreach (SchemaComponent c in references)
            {
                if (((SchemaType) c).isSameType(this))
                {
                    compiler.error("The definition of the union type " + getDescription() + " is circular", this);
                    throw new SchemaException("Circular definition found");
                }
            }

            references.Push(this);


            foreach (TypeReference tref in getMemberTypeReferences())
            {
                // An unresolved reference is skipped silently here. Only resolved members are
                // followed.
                tref.tryToResolve(compiler, false);
                if (tref.isResolved())
                {
                    SchemaType mtype = (SchemaType)tref.getTarget();
                    // A SimpleTypeDefinition is fixed up first, and its working type is then used
                    // as the real member type for the checks below.
                    if (mtype is SimpleTypeDefinition)
                    {
                        ((SimpleTypeDefinition)mtype).fixup(compiler);
                        mtype = ((SimpleTypeDefinition)mtype).getWorkingType();
                    } 

                    // For a nested union, the walk covers both the union and its chain of union
                    // base types, because a restricted union can inherit its members from those
                    // bases.
                    if (mtype is UserUnionType) 
                    {
                        ((UserUnionType)mtype).lookForCycles(references, compiler);
                        var base0 = mtype.getBaseType();
                        while (base0 is UserUnionType)
                        {
                            ((UserUnionType)base0).lookForCycles(references, compiler);
                            mtype = base0;
                            base0 = mtype.getBaseType();
                        }
                    } 
                    else if (mtype is UserListType) 
                    {
                        var itemType = ((UserListType)mtype).getItemType();
                        if (itemType is SimpleTypeDefinition)
                        {
                            ((SimpleTypeDefinition)itemType).fixup(compiler);
                            itemType = ((SimpleTypeDefinition)itemType).getWorkingType();
                        }
                        // A list is not pushed on the stack, so an item type equal to this union
                        // is checked directly. This catches a definition like union(list of
                        // itself).
                        if (itemType.isSameType(this))
                        {
                            compiler.error("The definition of the union type " + getDescription() + " is circular",this);
                            throw new SchemaException("Circular definition found");
                        }
                        if (itemType is UserUnionType)
                        {
                            ((UserUnionType)itemType).lookForCycles(references, compiler);
                            var base1 = itemType.getBaseType();
                            while (base1 is UserUnionType)
                            {
                                ((UserUnionType)base1).lookForCycles(references, compiler);
                                itemType = (UserUnionType)base1;
                                base1 = itemType.getBaseType();
                            }
                        }
                    }
                }
            }
            // Leaves the stack as it was on entry, so sibling members are checked against the same
            // path.
            references.Pop();
        }

        public override ValidationFailure validateContent(UnicodeString value, NamespaceResolver nsResolver, ConversionRules rules)
        {
            // firstFailure records an incomplete-schema message when a member cannot be resolved.
            // The loop still goes on, so a later member can accept the value.
            ValidationFailure firstFailure = null;
            SimpleType firstMatch = null;
            foreach (TypeReference tref in getMemberTypeReferences())
            {
                SimpleType memberType = null;
                try
                {
                    memberType = (SimpleType)tref.getTarget();
                }
                catch (MissingComponentException err)
                {
                    firstFailure = new ValidationFailure("Cannot validate against union type because the schema is incomplete. " + err.Message);
                }
                // First member wins. Example: for members [xs:integer, xs:string], the value "12"
                // is accepted by xs:integer and xs:string is never tried.
                if (memberType != null && memberType.validateContent(value, nsResolver, rules) == null)
                {
                    firstMatch = memberType;
                    break;
                }
            }
            if (firstMatch != null)
            {
                // When restricting another union, the value is whitespace-normalized as the
                // matched member requires, converted to a typed value, and checked against this
                // type's extended facet list. Any conversion error becomes a base-type mismatch.
                if (getBaseType() is UserUnionType)
                {
                    try
                    {
                        value = Whitespace.applyWhitespaceNormalization(firstMatch.getWhitespaceAction(), value);
                        var baseValue = firstMatch.getTypedValue(value, nsResolver, rules);
                        firstFailure = checkAgainstFacets(baseValue, value, this.getExtendedFacetList(), rules);
                    }
                    catch (XPathException)
                    {
                        firstFailure = new ValidationFailure("Value " + Err.wrap(value, Err.VALUE) + " does not match base type of union type " + getDescription());
                    }
                }
                else
                {
                    // Clears any incomplete-schema failure recorded before the matching member was
                    // found.
                    firstFailure = null;
                }
            }
            else if (firstFailure == null)
            {
                // The generic no-match message is used only if no incomplete-schema failure was
                // recorded, so that more specific cause is kept.
                firstFailure = new ValidationFailure("Value " + Err.wrap(value, Err.VALUE) + " does not match any member of union type " + getDescription());
            }
            return firstFailure;
        }

        /// <summary>
        /// Check a value against the facets of this user-defined union type
        /// The method also checks that the value conforms to the facets of the base type (and
        /// the base type of the base type, recursively)
        /// </summary>
        /// <param name="value">the value being validated. The supplied value must already have been validated against
        /// the appropriate member type of the union.</param>
        /// <param name="rules">the set of conversion rules in force</param>
        /// <returns>a ValidationFailure if the value is not valid, or null if it is valid</returns>
        public ValidationFailure checkAgainstFacets(AtomicValue value, ConversionRules rules)
        {
            // Uses the value's canonical lexical form as the lexical input for the facet check.
            return checkAgainstFacets(value, value.getCanonicalLexicalRepresentation(), getExtendedFacetList(), rules);
        }

        /// <summary>
        /// Same first-match rule as validateContent(), but unresolved members are simply skipped.
        /// It returns null when no member accepts the value.
        /// </summary>
        private SimpleType getMatchingMemberType(UnicodeString value, NamespaceResolver resolver, ConversionRules rules)
        {
            foreach (TypeReference tref in getMemberTypeReferences())
            {
                try
                {
                    var memberType = (SimpleType)tref.getTarget();
                    if (memberType.validateContent(value, resolver, rules) == null)
                    {
                        return memberType;
                    }
                }
                catch (MissingComponentException)
                {
                    // no action: the find method will throw an exception anyway
                }
            }
            return null;
        }

        public override AtomicSequence getTypedValue(UnicodeString value, NamespaceResolver resolver, ConversionRules rules)
        {
            AtomicSequence firstMatch = null;
            foreach (TypeReference tref in getMemberTypeReferences())
            {
                SimpleType memberType = null;
                try
                {
                    // Unlike validateContent(), an unresolved member stops the conversion at once
                    // with an incomplete-schema error, even if a later member would match.
                    memberType = (SimpleType)tref.getTarget();
                }
                catch (MissingComponentException err)
                {
                    ValidationFailure cause = new ValidationFailure(
                            "Cannot validate against union type because the schema is incomplete. " + err.Message);
                    cause.setSchemaType(this);
                    throw cause.makeException();
                }
                try
                {
                    if (memberType.validateContent(value, resolver, rules) == null)
                    {
                        firstMatch = memberType.getTypedValue(value, resolver, rules);
                        break;
                    }
                }
                catch (ValidationException)
                {
                }
            }
            if (firstMatch != null)
            {
                SchemaType base0 = getBaseType();
                if (base0 is UserUnionType)
                {
                    // The facet check uses the typed value produced by the base union, which
                    // applies the same rules recursively up the chain. The value returned is still
                    // the one from this union's first matching member.
                    AtomicSequence firstMatch0 = ((UserUnionType)base0).getTypedValue(value, resolver, rules);
                    ValidationFailure failure = checkAgainstFacets(firstMatch0, value, getExtendedFacetList(), rules);
                    if (failure != null)
                    {
                        throw failure.makeException();
                    }
                }
                return firstMatch;
            }
            // Reached only when no member accepted the value.
            var cause2 = new ValidationFailure(
                    "Value " + Err.wrap(value, Err.VALUE) + " does not match any member of union type " + getDescription());
            cause2.setSchemaType(this);
            throw cause2.makeException();
        }

        protected internal override void serializeVariety(SchemaModelSerializer serializer)
        {
            // Emit the variety attribute and the memberTypes attribute
            serializer.emitAttribute("variety", "union");
            // Builds the memberTypes attribute as space-separated type links in member order, for
            // example "link1 link2". Each member must be resolvable here.
            var buffer = new StringBuilder(64);
            foreach (TypeReference tref in getMemberTypeReferences())
            {
                var type = (SimpleType)tref.getTarget();
                if (buffer.length() != 0)
                {
                    buffer.append(" ");
                }
                buffer.append(serializer.getTypeLink(type));
            }
            serializer.emitAttribute("memberTypes", buffer.ToString());
        }

        public bool matches(Item item, TypeHierarchy th)
        {
            // Non-atomic items such as nodes never match, even if their typed value would.
            if (!(item is AtomicValue))
            {
                return false;
            }
            foreach (TypeReference tref in getMemberTypeReferences())
            {
                try
                {
                    var mtype = (PlainType)tref.getTarget();
                    if (mtype.matches(item, th))
                    {
                        return true;
                    }
                }
                catch (MissingComponentException)
                {
                    // An unresolved member ends the test with false, even when a later member
                    // could match.
                    return false;
                }
            }
            return false;
        }

        public ItemType getPrimitiveItemType()
        {
            // Members may have different primitive types, so the union reports xs:anyAtomicType as
            // its primitive type.
            return BuiltInAtomicType.ANY_ATOMIC;
        }

        public int getPrimitiveType()
        {
            return StandardNames.XS_ANY_ATOMIC_TYPE;
        }

        public PlainType getAtomizedItemType()
        {
            return this;
        }

        public bool isAtomizable(TypeHierarchy th)
        {
            return true;
        }

        /// <summary>
        /// Flattens the members depth-first in declaration order. A nested union is added itself,
        /// because it is a PlainType, and then followed by its own members.
        /// </summary>
        public IList<PlainType> getPlainMemberTypes()
        {
            var list = new List<PlainType>(10);
            gatherPlainMemberTypes(list);
            return list;
        }


        private void gatherPlainMemberTypes(IList<PlainType> s)
        {
            foreach (TypeReference tref in getMemberTypeReferences())
            {
                var mtype = (SimpleType)tref.getTarget();
                if (mtype is PlainType)
                {
                    s.Add((PlainType)mtype);
                }
                if (mtype is UserUnionType)
                {
                    ((UserUnionType)mtype).gatherPlainMemberTypes(s);
                }
            }
        }

        /// <summary>
        /// Multiplies the priorities of all flattened plain members, so an empty union gives 1. For
        /// example, two members with 0.5 each give 0.25. Nested unions add both their own product
        /// and their members' factors. A missing member gives -1.
        /// </summary>
        public double getDefaultPriority()
        {
            try
            {
                double p = 1;
                foreach (PlainType member in getPlainMemberTypes())
                {
                    p *= member.getDefaultPriority();
                }
                return p;
            }
            catch (MissingComponentException)
            {
                return -1;
            }

        }

        public override string ToString()
        {
            // Anonymous unions are shown as "union(a, b)". The names come from the references, so
            // this string can be built without resolving the targets.
            if (isAnonymousType())
            {
                var sb = new StringBuilder(256);
                sb.append("union(");
                foreach (TypeReference tref in getMemberTypeReferences())
                {
                    // Cannot call getMemberType() or getEQName() here because
                    // they will fatal on an error
                    var memberName = tref.getTargetComponentName().getDisplayName();
                    sb.append(memberName);
                    sb.append(", ");
                }
                // Removes the trailing ", " that the loop leaves after the last member.
                sb.setLength(sb.length() - 2);
                sb.append(")");
                return sb.ToString();
            }
            else
            {
                return getDisplayName();
            }
        }

        public string toExportString()
        {
            if (isAnonymousType())
            {
                var sb = new StringBuilder(256);
                sb.append("union(");
                foreach (TypeReference tref in getMemberTypeReferences())
                {
                    try
                    {
                        var memberName = (PlainType)tref.getTarget();
                        sb.append(memberName.toExportString());
                    }
                    catch (MissingComponentException)
                    {
                        // An unresolved member is exported as xs:anyAtomicType so the union(...)
                        // text remains complete.
                        sb.append("xs:anyAtomicType");
                    }
                    sb.append(", ");
                }
                sb.setLength(sb.length() - 2);
                sb.append(")");
                return sb.ToString();
            }
            else
            {
                // Named unions are exported by their EQName instead of listing their members.
                return getEQName();
            }
        }

        public override string getDescription()
        {
            // Anonymous unions have no name to describe them, so the member listing from
            // ToString() is used instead.
            return isAnonymousType() ? ToString() : base.getDescription();
        }

        public virtual double getNormalizedDefaultPriority()
        {
            // Maps the default priority from the range -1..1 into 0..1. For example, 0.25 becomes
            // 0.625 and -1 becomes 0.
            return (getDefaultPriority() + 1) / 2.0;
        }

        public virtual string getFullAlphaCode()
        {
            return getBasicAlphaCode();
        }

        public virtual Optional<string> explainMismatch(Item item, TypeHierarchy th)
        {
            // Only atomic items get an explanation. For other items an empty Optional is returned.
            if (item.getGenre() == Genre.ATOMIC)
            {
                var buff = new StringBuilder(256);
                buff.append("The required type is a union type allowing any of ");
                var join = "(";
                try
                {
                    // getPlainMemberTypes() builds its whole list before any name is appended, so
                    // an unresolved member replaces all the names with the placeholder text.
                    foreach (PlainType member in getPlainMemberTypes())
                    {
                        buff.append(join);
                        join = ", ";
                        buff.append(member.getTypeName().getDisplayName());
                    }
                }
                catch (MissingComponentException)
                {
                    buff.append("*member types unobtainable*");
                }

                buff.append("), but the supplied type " + ((AtomicValue)item).getItemType().getDisplayName() + " is not any of these");
                return Optional<string>.of(buff.ToString());
            }
            else
            {
                return Optional<string>.empty();
            }
        }
    }


}
